/*
 * Holds proxy settings: host, port, user name, password and NTLM domain. Each setting carries both
 * DataMember and XmlElement, so it can be serialized by DataContractSerializer and by
 * XmlSerializer. Credential builds a NetworkCredential from the user fields on each read.
 * IsProvided treats the host as the only required value. A port of -1 means no port was given, and
 * ToString prints it as empty.
 */
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using System.Globalization;

namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    [DataContract]
    public class ProxyConnectionInfo
    {
        #region Members
        private string m_Host;
        private string m_NTLMDomain;
        private string m_Password;
        private int m_Port;
        private string m_UserName;

        public ProxyConnectionInfo()
        {
            // -1 marks the port as unset; ToString checks for this exact value.
            Port = -1;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Property to get the Credentials from the UserName and Password Properties
        /// </summary>
        public NetworkCredential Credential
        {
            get
            {
                var cred = new NetworkCredential();

                // A null or whitespace user name makes the property return null rather than an
                // empty credential. For example, UserName "  " gives null even when a password and
                // domain are set.
                if (string.IsNullOrWhiteSpace(UserName))
                    return null;

                cred.UserName = UserName;

                // Blank passwords and domains are skipped, so the NetworkCredential keeps its own
                // defaults for them.
                if (!string.IsNullOrWhiteSpace(Password))
                    cred.Password = Password;

                if (!string.IsNullOrWhiteSpace(NTLMDomain))
                    cred.Domain = NTLMDomain;

                return cred;
            }
        }

        /// <summary>
        /// Property to check if this object has proper values
        /// </summary>
        public bool IsProvided
        {
            get
            {
                // the host is the only required property
                return !string.IsNullOrWhiteSpace(Host);
            }
        }

        /// <summary>
        /// The lowercase names apply only when serialized with XmlSerializer; DataMember covers
        /// DataContractSerializer.
        /// </summary>
        [XmlElement("host")]
        [DataMember]
        public string Host
        {
            get { return m_Host; }
            set { m_Host = value; }
        }

        [XmlElement("ntlmDomain")]
        [DataMember]
        public string NTLMDomain
        {
            get { return m_NTLMDomain; }
            set { m_NTLMDomain = value; }
        }

        [XmlElement("password")]
        [DataMember]
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        [XmlElement("port")]
        [DataMember]
        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        [XmlElement("userName")]
        [DataMember]
        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }
        #endregion

        #region ToString Override
        /// <summary>
        /// Returns string representation of the proxy info
        /// </summary>
        /// <returns>
        /// Host: {HostName}, Port: {PortNumber}, UserName: {UserName}, Password: {Password}, NTLMDomain: {Domain}
        /// </returns>
        public override string ToString()
        {
            var sb = new StringBuilder();

            // Null text fields print as empty, so the output always has all five labels.
            sb.AppendFormat("Host: {0}", Host ?? string.Empty);
            sb.Append(", ");
            // Port 8080 prints "Port: 8080" and -1 prints "Port: ". The invariant culture keeps
            // the number's format the same on every machine.
            sb.AppendFormat("Port: {0}", Port == -1 ? string.Empty : Port.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.AppendFormat("UserName: {0}", UserName ?? string.Empty);
            sb.Append(", ");
            sb.AppendFormat("Password: {0}", Password ?? string.Empty);
            sb.Append(", ");
            sb.AppendFormat("NTLMDomain: {0}", NTLMDomain ?? string.Empty);

            return sb.ToString();
        }
        #endregion
    }
}
