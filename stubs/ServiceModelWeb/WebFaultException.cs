// Stand-in for System.ServiceModel.Web.WebFaultException, which Mono 6.8 does not have: a fault
// that carries the HTTP status code to answer with.
using System.Net;

namespace System.ServiceModel.Web
{
    public class WebFaultException : FaultException<HttpStatusCode>
    {
        public WebFaultException(HttpStatusCode statusCode) : base(statusCode)
        {
        }
    }
}
