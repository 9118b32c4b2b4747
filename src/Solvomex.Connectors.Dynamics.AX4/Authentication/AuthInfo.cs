/*
 * Holds the domain, password and user name used to reach a WSDL endpoint, and combines them into a
 * NetworkCredential. Each getter rejects a value that is null, empty or whitespace. Setters store
 * whatever they receive, so checking happens only on read. Reading Credentials therefore fails
 * before any request is built unless all three values have been set.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Authentication
{
    using System;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    using Solvomex.Connectors.Dynamics.AX4.Support;

    [DataContract]
    public class AuthInfo : LogBase
    {
        #region Fields
        /// <summary>
        /// Fields start as empty strings, so reading a property before its setter has run throws
        /// instead of returning null.
        /// </summary>
        private string _domain = string.Empty;
        private string _password = string.Empty;
        private string _username = string.Empty;
        #endregion


        [XmlElement("domain")]
        [DataMember]
        public string Domain
        {
            get
            {
                ThrowExceptionIfNotInitialized("domain", _domain);
                return _domain;
            }
            set
            {
                _domain = value;
            }
        }

        [DataMember]
        [XmlElement("password")]
        public string Password
        {
            get
            {
                ThrowExceptionIfNotInitialized("password", _password);
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        [DataMember]
        [XmlElement("username")]
        public string Username
        {
            get
            {
                ThrowExceptionIfNotInitialized("username", _username);
                return _username;
            }
            set
            {
                _username = value;
            }
        }

        public NetworkCredential Credentials
        {
            get
            {
                // Reads through the checked getters in argument order, so a missing user name is
                // reported before the password, and the password before the domain.
                return new NetworkCredential(Username, Password, Domain);
            }
        }

        private void ThrowExceptionIfNotInitialized(string paramName, string connectionParam)
        {
            // Whitespace-only values count as unset. The message is formatted with the parameter
            // name, such as "domain".
            if (string.IsNullOrWhiteSpace(connectionParam))
                throw new Exception(string.Format(Messages.Instance.ParamCannotBeEmptyFormat, paramName));
        }
    }
}
