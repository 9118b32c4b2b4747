/*
 * Request body holding one Parameter value, serialized as a "parameter" XML element.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    [DataContract]
    public class OpRequest
    {
        [XmlElement("parameter")]
        [DataMember]
        public Parameter Parameters { get; set; }
    }
}
