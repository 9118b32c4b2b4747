namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    /// <summary>
    /// represents a web service definition.
    /// </summary>
    /// <remarks>
    /// WSDLs should not be confused with a service's endpoint.
    /// They do not necessarily show what will be consumed.  When a service
    /// is reconfigured, it may be reflected that way in a WSDL, or
    /// it may not.
    /// </remarks>
    public class WSDL
    {
        /// <summary>
        /// The value exposed as Endpoint; no other state is kept.
        /// </summary>
        private string _endpoint;
        /// <summary>
        /// gets and sets the endpoint of the web service.
        /// </summary>
        public string Endpoint { get { return _endpoint; } set { _endpoint = value; } }
    }
}
