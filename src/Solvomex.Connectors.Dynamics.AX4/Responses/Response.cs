/*
 * Base result shape holding a success flag and a message. Success starts false, so a response
 * reads as failed until something sets it.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    [DataContract]
    public class Response
    {
        public Response()
        {
            Success = false;
        }

        /// <summary>
        /// Order places success before message in DataContract output.
        /// </summary>
        [XmlElement("success")]
        [DataMember(Order = 0)]
        public bool Success { get; set; }

        [XmlElement("message")]
        [DataMember(Order = 1)]
        public string Message { get; set; }
    }
}
