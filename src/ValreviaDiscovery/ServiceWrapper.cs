namespace ValreviaDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a channel of the contract T to the application server at
    /// net.tcp://{valueA}:{valueB}/{T's name}, where valueA is the host and valueB the port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            ObjectArrayKnownType.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
