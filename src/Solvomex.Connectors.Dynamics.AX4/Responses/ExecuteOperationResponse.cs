/*
 * Builds the reply for an executed service operation, from either an exception or the object the
 * operation returned. A failure carries an exception message. A success carries the service and
 * operation names and the result serialized to XML. That XML is emitted inside a CDATA section, so
 * markup in the payload is not escaped by the outer serializer.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    using Solvomex.Connectors.Dynamics.AX4.Support;

    [DataContract]
    public class ExecuteOperationResponse : Response
    {
        #region Constructors

        public ExecuteOperationResponse()
        {
        }

        /// <summary>
        /// A null exception gives Success true and no message. Otherwise the inner exception's
        /// message is used when there is one, looking only one level deep.
        /// </summary>
        public ExecuteOperationResponse(Exception exception)
        {
            this.Success = exception == null;
            if (exception != null)
                this.Message = exception.InnerException == null ? exception.Message : exception.InnerException.Message;
        }

        public ExecuteOperationResponse(string serviceName, string operationName, object result)
        {
            // An exception returned as the result marks a failure and leaves ServiceName,
            // OperationName and ReturnXml unset.
            if (result is Exception)
            {
                this.Success = false;
                var exception = result as Exception;
                this.Message = exception.InnerException == null ? exception.Message : exception.InnerException.Message;

            }
            else
            {
                // Success and Message follow the same null test, so they always agree.
                this.Success = result != null;
                this.Message = result != null ? Messages.Instance.ExecuteOperationSuccess : Messages.Instance.ExecuteOperationFailed;

                this.ServiceName = serviceName;
                this.OperationName = operationName;
                this.ReturnXml = result.Serialize();
            }
        }

        #endregion Constructors

        #region Properties

        [XmlElement("servicename")]
        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        [XmlElement("operationname")]
        public string OperationName { get; set; }

        [DataMember]
        [XmlElement("value")]
        public XmlCDataSection CDataReturnXml
        {
            get
            {
                // Wraps ReturnXml in a new CDATA section on every read, so the payload travels
                // unescaped under the "value" element.
                return new XmlDocument().CreateCDataSection(this.ReturnXml);
            }
            set
            {
                ReturnXml = value.Value;
            }
        }

        /// <summary>
        /// Kept out of XML output so the payload appears only once, through CDataReturnXml.
        /// </summary>
        [XmlIgnore]
        public string ReturnXml { get; set; }

        #endregion Properties
    }
}
