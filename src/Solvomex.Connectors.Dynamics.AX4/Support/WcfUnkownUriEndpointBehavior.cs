/*
 * Endpoint behavior that, on the service side, replaces the endpoint's catch-all operation for
 * unmatched messages with one handing them to UnknownUriDispatcher; the validate,
 * binding-parameter and client hooks do nothing.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    public class WcfUnkownUriEndpointBehavior : IEndpointBehavior
    {
        #region IEndpointBehavior Members

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {

            // Removes the current catch-all from Operations, if it is listed there, before
            // replacing it.
            endpointDispatcher.DispatchRuntime.Operations.Remove(endpointDispatcher.DispatchRuntime.UnhandledDispatchOperation);
            // Name, action and reply action are all wildcards. With request deserialization and
            // reply serialization turned off, the invoker works with raw Message objects instead
            // of typed parameters.
            endpointDispatcher.DispatchRuntime.UnhandledDispatchOperation = new DispatchOperation(endpointDispatcher.DispatchRuntime, "*", "*", "*")
            {
                DeserializeRequest = false,
                SerializeReply = false,
                Invoker = new UnknownUriDispatcher()
            };

        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
        {
        }

        #endregion
    }
}
