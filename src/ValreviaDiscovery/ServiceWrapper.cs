namespace ValreviaDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens a channel of the contract T to the application server at
    /// net.tcp://{host}:{port}/{T's name}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            ObjectArrayKnownType.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
