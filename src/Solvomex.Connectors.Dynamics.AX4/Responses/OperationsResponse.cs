/*
 * Reports the services found behind an endpoint, or why they could not be listed. Each constructor
 * fills the inherited Success and Message. The exception form takes its text from one level of
 * inner exception at most. The service form turns each type-to-details pair into a ServiceInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Solvomex.Connectors.Dynamics.AX4.Support;

namespace Solvomex.Connectors.Dynamics.AX4.Responses
{
    [DataContract]
    public class OperationsResponse : Response
    {
        public OperationsResponse()
        {
        }

        public OperationsResponse(string wsdlKey)
        {
        }

        public OperationsResponse(Exception exception)
        {
            Success = false;
            // Only the direct inner exception is consulted. Its message replaces the outer one,
            // and deeper nesting is not unwrapped.
            Message = exception.InnerException == null ? exception.Message : exception.InnerException.Message;
        }

        public OperationsResponse(IEnumerable<KeyValuePair<Type, ServiceDetails>> result)
        {
            // A null result becomes an empty list, so Services is an empty array rather than null
            // while Success is false.
            var services = (result ?? Enumerable.Empty<KeyValuePair<Type, ServiceDetails>>()).ToList()
                      .ConvertAll(r => new ServiceInfo(r));

            Success = result != null;
            Message = result != null
                      ? Messages.Instance.OperationSuccess
                      : Messages.Instance.OperationFailed;

            Services = services.ToArray();
        }

        [DataMember]
        [XmlArray("services")]
        [XmlArrayItem("service")]
        public ServiceInfo[] Services { get; set; }
    }
}
