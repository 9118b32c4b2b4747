/*
 * Declares a WCF service contract with four operations, each taking a Request as an XML POST body
 * and returning XML. The XmlSerializerFormat attribute makes request and response types go through
 * XmlSerializer, so their XmlElement names set the wire shape. Each operation also declares
 * HttpStatusCode as its fault detail type.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using Solvomex.Connectors.Dynamics.AX4.Requests;
using Solvomex.Connectors.Dynamics.AX4.Responses;

namespace Solvomex.Connectors.Dynamics.AX4.Service.Contract
{
    [ServiceContract]
    [XmlSerializerFormat]
    public interface IDynamicsAXConnectorService
    {
        [FaultContract(typeof(HttpStatusCode))]
        [WebInvoke(Method = "POST", UriTemplate = "/ExecuteOperation",
           RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        [OperationContract]
        ExecuteOperationResponseCollection ExecuteOperation(Request request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/Operations",
           RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        [FaultContract(typeof(HttpStatusCode))]
        OperationsResponseCollection Operations(Request request);

        /// <summary>
        /// The URI template is plural while the method name is singular, so clients must post to
        /// /OperationSchemas.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(HttpStatusCode))]
        [WebInvoke(Method = "POST", UriTemplate = "/OperationSchemas",
           RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        OperationSchemaResponseCollection OperationSchema(Request request);
        
        /// <summary>
        /// Returns the base Response rather than a collection type.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "/TestConnection",
            RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        [OperationContract]
        [FaultContract(typeof(HttpStatusCode))]
        Response TestConnection(Request request);
    }
}
