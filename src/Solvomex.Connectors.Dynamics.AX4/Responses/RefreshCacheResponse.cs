/*
 * Reports the outcome of rebuilding a cached service proxy. There is one response per endpoint,
 * and the responses are collected under a "refreshcacheResponses" root. A successful refresh
 * carries the WSDL key of the proxy, and a failure carries the exception message.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using Solvomex.Connectors.Dynamics.AX4.Support;

    [XmlRoot("refreshcacheResponses")]
    public class RefreshCacheResponseCollection : ResponseCollection
    {
        #region Properties

        [DataMember]
        [XmlElement("refreshcacheResponse")]

        public RefreshCacheResponse[] Responses { get; set; }

        #endregion Properties
    }

    public class RefreshCacheResponse : Response
    {
        #region Constructors

        public RefreshCacheResponse()
        {
        }

        /// <summary>
        /// Uses the outer exception's message directly, with no look at an inner exception.
        /// </summary>
        public RefreshCacheResponse(Exception exception)
        {
            this.Success = false;
            this.Message = exception.Message;

        }

        public RefreshCacheResponse(string result)
        {
            // A null key means failure. Success and Message follow that same test, and WSDLKey
            // stays null.
            this.Success = result != null;
            this.Message = result != null ? Messages.Instance.RefreshCacheSuccess : Messages.Instance.RefreshCacheFailed;
            this.WSDLKey = result;
        }

        #endregion Constructors

        #region Properties

        [DataMember]
        [XmlElement("wsdlkey")]
        public string WSDLKey { get; set; }

        #endregion Properties
    }
}
