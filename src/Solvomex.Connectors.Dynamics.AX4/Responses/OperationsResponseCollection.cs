/*
 * Groups operations responses under an operationsResponses root, each written as an
 * operationsResponse element, beside the inherited success flag and message.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    [XmlRoot("operationsResponses")]
    public class OperationsResponseCollection : ResponseCollection
    {
        [DataMember]
        [XmlElement("operationsResponse")]
        public OperationsResponse[] Responses { get; set; }
    }
}
