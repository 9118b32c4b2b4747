/*
 * Base for batches of responses: an overall success flag that is false until set, and a message.
 * DataContractSerializer writes them in that order.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    [DataContract]
    public class ResponseCollection
    {
        public ResponseCollection()
        {
            Success = false;
        }

        [DataMember(Order = 0)]
        [XmlElement("success")]
        public bool Success { get; set; }

        [DataMember(Order = 1)]
        [XmlElement("message")]
        public string Message { get; set; }
    }
}
