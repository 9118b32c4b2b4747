// Stand-in for a Dynamics AX 4 server that publishes a SOAP web service, CustomerService.asmx: a
// document/literal customer service in the style of an AX document service. createCustomer stores
// the record sent to it under its AccountNum and returns that key; readCustomer returns the record
// stored under a key, or a SOAP fault for a key that is not stored. The records live in memory for
// the life of the process. GET ?wsdl returns CustomerService.wsdl with soap:address set to the URL
// listened on, a GET without ?wsdl a plain page, and a SOAP 1.2 WS-Transfer Get (what Mono's
// MetadataExchangeClient sends) the same WSDL in a WS-MetadataExchange GetResponse. It is plain
// HTTP with no sign-in: it takes whatever credentials come.
// Usage: mono AXServer.exe PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace AXServer
{
    static class Program
    {
        private const string ServicePath = "/CustomerService.asmx";
        private static readonly XNamespace Soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Addressing = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace Mex = "http://schemas.xmlsoap.org/ws/2004/09/mex";
        private static readonly XNamespace Wsdl = "http://schemas.xmlsoap.org/wsdl/";
        private static readonly XNamespace WsdlSoap = "http://schemas.xmlsoap.org/wsdl/soap/";
        private static readonly XNamespace Service = "http://schemas.contoso.com/ax/2006/02/CustomerService";
        private static readonly XNamespace Document = "http://schemas.contoso.com/ax/2006/02/documents/Customer";
        private static readonly Dictionary<string, XElement> Customers = new Dictionary<string, XElement>();

        static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("AX stand-in listening on http://localhost:{0}{1}", args[0], ServicePath);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url);
            if (!request.Url.AbsolutePath.Equals(ServicePath, StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }

            var serviceUrl = request.Url.GetLeftPart(UriPartial.Path);
            if (request.HttpMethod == "GET")
            {
                if (request.Url.Query.Equals("?wsdl", StringComparison.OrdinalIgnoreCase))
                    Write(context, "text/xml; charset=utf-8", ServiceDescription(serviceUrl));
                else
                    Write(context, "text/html; charset=utf-8",
                        "<html><body>CustomerService. Its description is at " + serviceUrl + "?wsdl</body></html>");
                return;
            }

            var envelope = XDocument.Load(request.InputStream).Root;
            // Any SOAP 1.2 envelope gets the metadata reply, whatever its Action says; only SOAP
            // 1.1 envelopes reach the customer operations, which are chosen by the body element's
            // local name and not by the SOAPAction header.
            if (envelope.Name.Namespace == Soap12)
            {
                var getResponse = new XElement(Soap12 + "Envelope",
                    new XElement(Soap12 + "Header",
                        new XElement(Addressing + "Action", "http://schemas.xmlsoap.org/ws/2004/09/transfer/GetResponse"),
                        new XElement(Addressing + "RelatesTo", (string) envelope.Descendants(Addressing + "MessageID").FirstOrDefault())),
                    new XElement(Soap12 + "Body",
                        new XElement(Mex + "Metadata",
                            new XElement(Mex + "MetadataSection",
                                new XAttribute("Dialect", Wsdl.NamespaceName),
                                new XAttribute("Identifier", Service.NamespaceName),
                                ServiceDescription(serviceUrl)))));
                Write(context, "application/soap+xml; charset=utf-8", getResponse);
                return;
            }

            var call = envelope.Element(Soap11 + "Body").Elements().First();
            XElement customer;
            switch (call.Name.LocalName)
            {
                case "createCustomer":
                    customer = call.Element(Service + "Customer");
                    var key = (string) customer.Element(Document + "AccountNum");
                    // Creating a customer whose AccountNum is already stored replaces the stored
                    // record without a fault and returns the same key, unlike AX, whose customer
                    // table keeps AccountNum unique.
                    Customers[key] = customer;
                    Reply(context, new XElement(Service + "createCustomerResponse",
                        new XElement(Service + "createCustomerResult", key)));
                    break;
                case "readCustomer":
                    var accountNum = (string) call.Element(Service + "AccountNum");
                    if (Customers.TryGetValue(accountNum, out customer))
                        Reply(context, new XElement(Service + "readCustomerResponse",
                            new XElement(Service + "readCustomerResult", customer.Elements())));
                    else
                        Fault(context, "No customer is stored under the key '" + accountNum + "'.");
                    break;
                default:
                    Fault(context, "The operation '" + call.Name.LocalName + "' is not defined.");
                    break;
            }
        }

        private static XElement ServiceDescription(string serviceUrl)
        {
            var description = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomerService.wsdl"));
            description.Descendants(WsdlSoap + "address").Single().SetAttributeValue("location", serviceUrl);
            return description;
        }

        private static void Reply(HttpListenerContext context, XElement body)
        {
            Write(context, "text/xml; charset=utf-8",
                new XElement(Soap11 + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap11), new XElement(Soap11 + "Body", body)));
        }

        private static void Fault(HttpListenerContext context, string reason)
        {
            context.Response.StatusCode = 500;
            Reply(context, new XElement(Soap11 + "Fault",
                new XElement("faultcode", "soap:Client"),
                new XElement("faultstring", reason)));
        }

        private static void Write(HttpListenerContext context, string contentType, object content)
        {
            var bytes = new UTF8Encoding(false).GetBytes(content.ToString());
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
