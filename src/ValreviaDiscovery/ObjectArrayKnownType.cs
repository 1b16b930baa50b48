namespace ValreviaDiscovery
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel.Description;

    /// <summary>
    /// Lets an object[] travel where a contract says object. Mono does not hand an operation's
    /// ServiceKnownType to the serializer of a synchronous operation, so every serializer of the
    /// contract is given typeof(object[]) as a known type. Used by both ends of the channel.
    /// </summary>
    public class ObjectArrayKnownType : DataContractSerializerOperationBehavior
    {
        public ObjectArrayKnownType(OperationDescription operation) : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> types = new List<Type>(knownTypes ?? new Type[0]);
            types.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, types);
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArrayKnownType(operation));
            }
        }
    }
}
