/*
 * Turns one entry of a map from type to ServiceDetails into a service name plus the names of that
 * service's operations, for listing what can be called.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using Solvomex.Connectors.Dynamics.AX4.Support;

    [DataContract]
    public class ServiceInfo
    {
        #region Constructors

        public ServiceInfo()
        {
        }

        public ServiceInfo(KeyValuePair<System.Type, ServiceDetails> pair)
        {
            // Type.ToString gives the full type name, including its namespace.
            this.ServiceName = pair.Key.ToString();
            // Copies the operation keys into an array, in the order the dictionary enumerates
            // them.
            this.OperationName = pair.Value.Operations.Keys.ToArray();
        }

        #endregion Constructors

        #region Properties

        [XmlElement("name")]
        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        [XmlArray("operations")]
        [XmlArrayItem("operation")]
        public string[] OperationName { get; set; }

        #endregion Properties
    }
}
