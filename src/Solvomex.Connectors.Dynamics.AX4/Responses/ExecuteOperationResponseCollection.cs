/*
 * Groups execute-operation results under an executeoperationResponses root, each written as a
 * repeated executeoperationResponse element, beside the inherited success flag and message.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    [XmlRoot("executeoperationResponses")]
    public class ExecuteOperationResponseCollection : ResponseCollection
    {
        [DataMember]
        [XmlElement("executeoperationResponse")]
        public ExecuteOperationResponse[] Responses { get; set; }
    }
}
