/*
 * Answers four HTTP routes with XML by calling the AX SOAP services through AXFacade. The three
 * item routes share Run, which admits the request through Admit, picks out the body's item
 * elements by name and maps each one through a route-specific run delegate, with a fail delegate
 * turning that item's exception into its own response. Describe builds an operation's request and
 * return schemas. Execute deserializes an item's parameters and invokes the operation by
 * reflection on a SOAP client. TestConnection uses Admit directly and reports in a single
 * Response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Solvomex.Connectors.Dynamics.AX4.Requests;
using Solvomex.Connectors.Dynamics.AX4.Responses;
using Solvomex.Connectors.Dynamics.AX4.Service.Contract;
using Solvomex.Connectors.Dynamics.AX4.Support;

namespace Solvomex.Connectors.Dynamics.AX4.Service
{
    /// <summary>
    /// The REST API over the AX SOAP services. Every route logs and validates the request, checks
    /// that the body's root element is the route's name and hands the request's AuthInfo to
    /// AXFacade before any AX call. Each item of a body gets its own response, in order, and one
    /// failing item does not stop the others.
    /// </summary>
    public class DynamicsAXConnectorService : ConnectorServiceBase, IDynamicsAXConnectorService
    {
        #region Routes

        public OperationsResponseCollection Operations(Request request)
        {
            var responses = new OperationsResponseCollection();
            // Each wsdl element's text goes to FetchServices, so three wsdl elements give three
            // OperationsResponse entries in body order. When admission fails or there are no
            // items, Run returns null, so Responses is null and Message alone holds the reason.
            responses.Responses = Run(request, RESTOps.Operations, responses, "wsdl",
                Messages.Instance.NoWSDLKeySpecifiedForOperations, Messages.Instance.ProxyCountMessageFormatForOperation,
                wsdl => new OperationsResponse(AXFacade.Instance.FetchServices(wsdl.Value)),
                exception => new OperationsResponse(exception));
            return responses;
        }

        public OperationSchemaResponseCollection OperationSchema(Request request)
        {
            var responses = new OperationSchemaResponseCollection();
            // A failing item keeps only the exception's message, and Success is not set on it
            // here.
            responses.Responses = Run(request, RESTOps.OperationSchemas, responses, "operation",
                Messages.Instance.NoOperationSpecifiedForOperationSchema, Messages.Instance.OperationCountMessageFormatForOperationSchema,
                operation => Describe(operation, request),
                exception => new OperationSchemasResponse { Message = exception.Message });
            return responses;
        }

        public ExecuteOperationResponseCollection ExecuteOperation(Request request)
        {
            var responses = new ExecuteOperationResponseCollection();
            // ExecuteOperation reuses the operation-schema message for an empty body, but uses its
            // own count format.
            responses.Responses = Run(request, RESTOps.ExecuteOperation, responses, "operation",
                Messages.Instance.NoOperationSpecifiedForOperationSchema, Messages.Instance.ExecuteCountMessageFormatForExecuteOperation,
                operation => Execute(operation, request),
                exception => new ExecuteOperationResponse(exception));
            return responses;
        }

        public Response TestConnection(Request request)
        {
            var response = new Response();
            // The outer try sends errors raised while admitting the request to RaiseError. The
            // inner try turns a failed connection test into an unsuccessful Response instead.
            try
            {
                string refusal;
                if (!Admit(request, RESTOps.TestConnection, out refusal))
                {
                    // A null refusal means ValidateRequest refused the request, so the route's
                    // generic validation message is used.
                    response.Message = refusal ?? Messages.Instance.TestConnectionRequestValidationError;
                    return response;
                }

                Log.Info(Messages.Instance.ConnectionPreVerificationMessage);
                try
                {
                    AXFacade.Instance.TestConnection(request.Body.SafeValue("wsdl"));
                    response.Success = true;
                    response.Message = Messages.Instance.TestConnectionSuccessful;
                }
                catch (Exception exception)
                {
                    // The message joins the failure text, the reason prefix and the exception
                    // message. The tests expect, for example, "Test connection failed. Reason:
                    // Invalid credentials provided. ..." after an authentication prefix. Success
                    // is left unset.
                    response.Message = Messages.Instance.TestConnectionFailed +
                                       Messages.Instance.TestConnectionFailureReason + exception.Message;
                }
            }
            catch (Exception exception)
            {
                RaiseError(exception);
            }
            return response;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Logs and validates the request, checks that the body's root element is the route's
        /// RESTOps name in lower case, and initializes AXFacade with the request's AuthInfo. The
        /// refusal is null when ValidateRequest refused the request.
        /// </summary>
        private bool Admit(Request request, RESTOps operation, out string refusal)
        {
            refusal = null;
            // Logging comes before validation, so refused requests are logged as well.
            LogRequest(request);
            if (!ValidateRequest(request))
                return false;

            // RESTOps.Operations expects "operations" and RESTOps.ExecuteOperation expects
            // "executeoperation", so a body written for another route is refused here.
            var expected = operation.ToString().ToLowerInvariant();
            var received = request.Body.Name.LocalName;
            if (received != expected)
            {
                // The format receives the expected name first and the received name second.
                refusal = string.Format(Messages.Instance.UnexpectedRequestBody, expected, received);
                return false;
            }

            // Init runs only after both checks pass, so a refused request does not initialize
            // AXFacade with its AuthInfo.
            AXFacade.Instance.Init(request.AuthInfo);
            return true;
        }

        /// <summary>
        /// Runs each itemName element of the body through run, or fail when run throws, and marks
        /// the collection successful once the items ran. An error outside the items goes through
        /// RaiseError.
        /// </summary>
        private TResponse[] Run<TResponse>(Request request, RESTOps operation, ResponseCollection responses,
            string itemName, string noItemsMessage, string countMessageFormat,
            Func<XElement, TResponse> run, Func<Exception, TResponse> fail)
        {
            try
            {
                string refusal;
                if (!Admit(request, operation, out refusal))
                {
                    responses.Message = refusal;
                    // Returning null leaves the caller's Responses null and Success unset.
                    return null;
                }

                // Only direct children whose name matches exactly count, and XName comparison is
                // case-sensitive, so a "WSDL" child is not an item for "wsdl".
                var items = request.Body.Elements(itemName).ToList();
                if (items.Count == 0)
                {
                    responses.Message = noItemsMessage;
                    return null;
                }

                Log.InfoFormat(countMessageFormat, items.Count);
                // ToArray runs every item here, inside the outer try. Each item's exception is
                // logged and mapped by fail, so it stays in that item's slot and the later items
                // still run.
                var results = items.Select(item =>
                {
                    try
                    {
                        return run(item);
                    }
                    catch (Exception exception)
                    {
                        Log.Error(Messages.Instance.ErrorOccurred + exception.Message, exception);
                        return fail(exception);
                    }
                }).ToArray();

                // Success means the items ran, not that each one succeeded; each item's outcome is
                // in its own response.
                responses.Success = true;
                responses.Message = Messages.Instance.OperationSuccessful;
                return results;
            }
            catch (Exception exception)
            {
                // This catches errors from Admit, the element lookup, logging or fail itself. The
                // null is returned only if RaiseError returns.
                RaiseError(exception);
                return null;
            }
        }

        private static OperationSchemasResponse Describe(XElement operation, Request request)
        {
            // The service name is lowered before lookup, while the operation name keeps its case.
            // An unknown service is reported as "'orderservice' service is not defined ...".
            var serviceName = operation.SafeValueLowerInvariant("servicename");
            var operationName = operation.SafeValue("operationname");
            var service = AXFacade.Instance[operation.SafeValue("wsdl"), serviceName, request.AuthInfo, true];
            // An unknown operation name throws from the dictionary indexer. For example,
            // deleteCustomer becomes that item's "given key was not present" failure.
            var details = service.Operations[operationName];
            // Single throws unless the operation has exactly one parameter, and Run turns that
            // into the item's failure.
            var parameter = details.Parameters.Single();

            // The request side carries the parameter's key, schemata, root element and namespace.
            // The response side carries the return type's root element, namespace and schemata.
            // WSDLChanged is copied from the service.
            return new OperationSchemasResponse
            {
                Success = true,
                Message = Messages.Instance.OperationSchemaSuccess,
                ServiceName = serviceName,
                OperationName = operationName,
                WSDLChanged = service.WSDLChanged,
                Request = new OpRequest
                {
                    Parameters = new Parameter(parameter.Key, Schemata(parameter.Value.Schemata),
                        parameter.Value.RootElement, parameter.Value.RootNamespace)
                },
                Response = new OpResponse
                {
                    Name = operationName,
                    RootElement = details.ReturnTypeRootElement,
                    RootNamespace = details.ReturnTypeRootNamespace,
                    SchemaSet = Schemata(details.ReturnTypeSchemata)
                }
            };
        }

        /// <summary>
        /// Reads the operation's parameter wrapper from the item and calls the operation on a
        /// fresh SOAP client, through the request's proxy when one is given.
        /// </summary>
        private static ExecuteOperationResponse Execute(XElement operation, Request request)
        {
            var serviceName = operation.SafeValueLowerInvariant("servicename");
            var operationName = operation.SafeValue("operationname");
            var service = AXFacade.Instance[operation.SafeValue("wsdl"), serviceName, request.AuthInfo, false];
            // As in Describe, the operation must have exactly one parameter, or Single throws.
            var parameters = service.Operations[operationName].Parameters.Values.Single();
            // SafeElement picks the item's child named by the parameter's root element, such as
            // Parameters. Its XML is deserialized, and the result must implement IParameterWrapper
            // or the cast throws.
            var wrapper = (IParameterWrapper) parameters.Deserialize(operation.SafeElement(parameters.RootElement).ToString());

            // Each item gets a new client, so a proxy set for one request is not carried to
            // another.
            var client = service.Instance(request.AuthInfo);
            var proxy = request.ProxyConnectionInfo;
            if (proxy.IsProvided)
            {
                // A port of -1 is treated as no port, so only the host is used. Host localhost
                // with port 1 gives new WebProxy("localhost", 1).
                client.Proxy = proxy.Port == -1 ? new WebProxy(proxy.Host) : new WebProxy(proxy.Host, proxy.Port);
                client.Proxy.Credentials = proxy.Credential;
            }

            // The public method named by the operation is invoked with the wrapper's parameters.
            // An exception thrown inside it arrives wrapped in a TargetInvocationException.
            var result = service.ServiceType.GetMethod(operationName).Invoke(client, wrapper.Parameters);
            return new ExecuteOperationResponse(serviceName, operationName, result);
        }

        private static Schema[] Schemata(IEnumerable<SchemaContainer> schemata)
        {
            // A null set of schemata gives null, not an empty array.
            return schemata == null ? null : schemata.Select(schema => new Schema(schema)).ToArray();
        }

        #endregion
    }
}
