/*
 * Reports whether a WSDL could be turned into a proxy, with one response per endpoint collected
 * under a "wsdlResponses" root. Success carries the WSDL key. Failure carries the inner
 * exception's message when there is one, otherwise the outer exception's message.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using Solvomex.Connectors.Dynamics.AX4.Support;

    [XmlRoot("wsdlResponses")]
    public class WSDLResponseCollection : ResponseCollection
    {
        [XmlElement("wsdlResponse")]
        [DataMember]

        public WSDLResponse[] Responses { get; set; }
    }

    [DataContract]
    public class WSDLResponse : Response
    {
        #region Constructors

        public WSDLResponse()
        {
        }

        public WSDLResponse(Exception exception)
        {
            this.Success = false;
            this.Message = exception.InnerException == null ? exception.Message : exception.InnerException.Message;
        }

        public WSDLResponse(string result)
        {
            // A null key means failure. Success and Message follow that same null test.
            this.Success = result != null;
            this.Message = result != null ? Messages.Instance.WsdlsSuccess : Messages.Instance.WsdlsFailed;
            this.WSDLKey = result;
        }

        #endregion Constructors

        #region Properties

        [XmlElement("wsdlkey")]
        [DataMember]
        public string WSDLKey { get; set; }

        #endregion Properties
    }
}
