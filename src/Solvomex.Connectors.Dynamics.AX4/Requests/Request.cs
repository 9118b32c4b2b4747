/*
 * Carries one incoming call: an XML body, the caller's credentials and proxy settings.
 * XmlSerializer reads these under the names body, authInfo and proxyConnectionInfo.
 */
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.Serialization;
using Solvomex.Connectors.Dynamics.AX4.Authentication;
using Solvomex.Connectors.Dynamics.AX4.Support;

namespace Solvomex.Connectors.Dynamics.AX4.Requests
{
    [DataContract]
    public class Request
    {
        public Request()
        {
            // Only runs when a constructor is called, as XmlSerializer does.
            // DataContractSerializer skips constructors, so ProxyConnectionInfo can then be null.
            ProxyConnectionInfo = new ProxyConnectionInfo();
        }

        [DataMember]
        [XmlElement("body")]
        public XElement Body { get; set; }

        [DataMember]
        [XmlElement("authInfo")]
        public AuthInfo AuthInfo { get; set; }

        [DataMember]
        [XmlElement("proxyConnectionInfo")]
        public ProxyConnectionInfo ProxyConnectionInfo { get; set; }
    }
}
