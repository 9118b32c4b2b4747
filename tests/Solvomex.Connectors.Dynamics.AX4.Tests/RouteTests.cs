/*
 * Exercises every route over HTTP against one host and one AX server process, both shared by all
 * tests through the HostAndAXServer fixture. Call, Operation, Create and Read build request bodies
 * as strings. Items asserts the collection's success and message, then reduces each item to
 * "success: message", so tests compare outcomes item by item, in order. The AX server stores
 * created customers for later reads, and each test uses its own account numbers.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Xunit;

namespace Solvomex.Connectors.Dynamics.AX4.Tests
{
    /// <summary>
    /// The host and the AX stand-in, started once for the route tests.
    /// </summary>
    public sealed class HostAndAXServer : IDisposable
    {
        /// <summary>
        /// Field initializers run in declaration order, so the AX server starts before the host.
        /// </summary>
        private readonly Started _axServer = Started.AXServer();
        internal readonly Started Host = Started.Host();

        public void Dispose()
        {
            // The processes stop in reverse order: the host first, then the AX server.
            Host.Dispose();
            _axServer.Dispose();
        }
    }

    public class RouteTests : IClassFixture<HostAndAXServer>
    {
        private const string Wsdl = "http://localhost:" + Started.AXServerPort + "/CustomerService.asmx";
        private const string Document = "http://schemas.contoso.com/ax/2006/02/documents/Customer";
        /// <summary>
        /// This default authInfo holds an account that the domain check accepts in the success
        /// tests.
        /// </summary>
        private const string Alice = "<authInfo><domain>CONTOSO</domain><password>secret</password><username>alice</username></authInfo>";

        private readonly HostAndAXServer _started;

        public RouteTests(HostAndAXServer started)
        {
            _started = started;
        }

        /// <summary>
        /// The rest argument follows the body and replaces the default authInfo, so a caller that
        /// adds other elements must include the authInfo itself.
        /// </summary>
        private static XElement Call(string route, string body, string rest = Alice)
        {
            return XElement.Parse(Started.Post(route, "<Request><body>" + body + "</body>" + rest + "</Request>"));
        }

        /// <summary>
        /// serviceName is a whole element, so passing "" drops servicename and yields the "Required
        /// 'servicename' element is missing." failure.
        /// </summary>
        private static string Operation(string operationName, string parameters, string serviceName = "<servicename>CustomerService</servicename>", string wsdl = Wsdl)
        {
            return "<operation><wsdl>" + wsdl + "</wsdl>" + serviceName + "<operationname>" + operationName +
                   "</operationname>" + parameters + "</operation>";
        }

        private static string Create(string accountNum, string name)
        {
            // Create puts AccountNum and Name in the document namespace, while Read's AccountNum
            // has no namespace.
            return Operation("createCustomer", "<Parameters><Customer><AccountNum xmlns='" + Document + "'>" + accountNum +
                                               "</AccountNum><Name xmlns='" + Document + "'>" + name + "</Name></Customer></Parameters>");
        }

        private static string Read(string accountNum)
        {
            return Operation("readCustomer", "<Parameters><AccountNum>" + accountNum + "</AccountNum></Parameters>");
        }

        private static string[] Items(XElement responses, string name)
        {
            Assert.Equal("true", (string) responses.Element("success"));
            Assert.Equal("Operation successful.", (string) responses.Element("message"));
            // An item reading success true and message "Operation was successfully executed."
            // becomes "true: Operation was successfully executed.".
            return responses.Elements(name).Select(item => (string) item.Element("success") + ": " + (string) item.Element("message")).ToArray();
        }

        [Fact]
        public void OperationsListsTheServicesOfEachWsdlAndFailsAnUnreachableOneAlone()
        {
            // The second URL has an "x" appended and answers 404. Only that item fails, and the
            // first and third succeed.
            var responses = Call("Operations", "<operations><wsdl>" + Wsdl + "</wsdl><wsdl>" + Wsdl + "x</wsdl><wsdl>" + Wsdl + "?wsdl</wsdl></operations>");

            Assert.Equal(new[]
            {
                "true: Extraction of service info was successful.",
                "false: The remote server returned an error: (404) Not Found.",
                "true: Extraction of service info was successful."
            }, Items(responses, "operationsResponse"));
            var service = responses.Elements("operationsResponse").First().Element("services").Element("service");
            Assert.Equal("CustomerService", (string) service.Element("name"));
            Assert.Equal(new[] { "createCustomer", "readCustomer" }, service.Element("operations").Elements("operation").Select(o => o.Value));
        }

        [Fact]
        public void OperationSchemasGivesEachOperationsWrapperAndReturnTypeOrItsFault()
        {
            // There are five items: two valid, an unknown service, an unknown operation, and one
            // with no servicename.
            var responses = Call("OperationSchemas", "<operationschemas>" +
                Operation("createCustomer", "") + Operation("readCustomer", "") +
                Operation("readCustomer", "", "<servicename>OrderService</servicename>") +
                Operation("deleteCustomer", "") + Operation("readCustomer", "", "") + "</operationschemas>");

            Assert.Equal(new[]
            {
                "true: Extraction of opeartion schema info was successful.",
                "true: Extraction of opeartion schema info was successful.",
                "false: 'orderservice' service is not defined at the specified WSDL endpoint.",
                "false: The given key 'deleteCustomer' was not present in the dictionary.",
                "false: Required 'servicename' element is missing. "
            }, Items(responses, "operationSchemasResponse"));
            var create = responses.Elements("operationSchemasResponse").First();
            var parameter = create.Element("request").Element("parameter");
            Assert.Equal("CustomerService_createCustomer_Params", (string) parameter.Element("name"));
            Assert.Equal("Parameters", (string) parameter.Element("rootelement"));
            Assert.Contains(parameter.Descendants("xsd"), xsd => xsd.Value.Contains("name=\"AxdCustomer\""));
            var read = responses.Elements("operationSchemasResponse").ElementAt(1).Element("response");
            Assert.Equal("AxdCustomer", (string) read.Element("rootelement"));
        }

        [Fact]
        public void OperationSchemasReadsTheWsdlOfAUrlGivenWithoutIt()
        {
            // The service part of the URL is lowered. The item succeeds and reports wsdlchanged as
            // true.
            var responses = Call("OperationSchemas", "<operationschemas>" +
                Operation("readCustomer", "", wsdl: Wsdl.Replace("CustomerService", "customerservice")) + "</operationschemas>");

            Assert.Equal(new[] { "true: Extraction of opeartion schema info was successful." }, Items(responses, "operationSchemasResponse"));
            Assert.Equal("true", (string) responses.Element("operationSchemasResponse").Element("wsdlchanged"));
        }

        [Fact]
        public void ExecuteOperationCreatesRecordsAndReadsOneBack()
        {
            var responses = Call("ExecuteOperation", "<executeoperation>" +
                Create("C-1", "Fabrikam") + Create("C-2", "Northwind") + Read("C-2") + "</executeoperation>");

            Assert.Equal(Enumerable.Repeat("true: Operation was successfully executed.", 3), Items(responses, "executeoperationResponse"));
            // Each item's value element holds XML as text, which is parsed again.
            var values = responses.Elements("executeoperationResponse").Select(item => XElement.Parse((string) item.Element("value"))).ToArray();
            Assert.Equal("C-1", values[0].Value);
            // The third item reads back C-2, which was created earlier in the same call, and gets
            // its Name.
            Assert.Equal("Northwind", (string) values[2].Element(XName.Get("Name", Document)));
        }

        [Fact]
        public void ExecuteOperationAnswersEachBadItemWithItsOwnReason()
        {
            // Three bad items are sent: an unknown key, a missing servicename, and a missing
            // Parameters element, since Operation was given "".
            var responses = Call("ExecuteOperation", "<executeoperation>" +
                Read("C-404") + Operation("readCustomer", "<Parameters/>", "") +
                Operation("readCustomer", "") + "</executeoperation>");

            Assert.Equal(new[]
            {
                "false: No customer is stored under the key 'C-404'.",
                "false: Required 'servicename' element is missing. ",
                "false: Required 'Parameters' element is missing. "
            }, Items(responses, "executeoperationResponse"));
        }

        [Fact]
        public void ExecuteOperationGoesThroughTheGivenProxy()
        {
            // The create goes to the machine name, and the proxy points at port 1 on localhost,
            // where nothing listens. The later read of C-3 without a proxy shows the proxied
            // create stored nothing.
            var atMachineName = Wsdl.Replace("localhost", Dns.GetHostName());
            var nothingListens = "<proxyConnectionInfo><host>localhost</host><port>1</port></proxyConnectionInfo>";
            var create = Operation("createCustomer", "<Parameters><Customer><AccountNum xmlns='" + Document + "'>C-3</AccountNum></Customer></Parameters>", wsdl: atMachineName);

            var proxied = Call("ExecuteOperation", "<executeoperation>" + create + "</executeoperation>", Alice + nothingListens);
            var read = Call("ExecuteOperation", "<executeoperation>" + Read("C-3") + "</executeoperation>");

            Assert.StartsWith("false: ", Items(proxied, "executeoperationResponse").Single());
            Assert.Equal(new[] { "false: No customer is stored under the key 'C-3'." }, Items(read, "executeoperationResponse"));
        }

        [Fact]
        public void TestConnectionSucceedsForAnAccountOfTheDomain()
        {
            var response = Call("TestConnection", "<testconnection><wsdl>" + Wsdl + "</wsdl></testconnection>");

            Assert.Equal("true", (string) response.Element("success"));
            Assert.Equal("Test connection was successful.", (string) response.Element("message"));
        }

        /// <summary>
        /// The cases are a wrong password, a domain the directory lacks, and an empty username.
        /// </summary>
        [Theory]
        [InlineData("CONTOSO", "wrong", "alice", "Invalid credentials provided. Either the username, or the password, or both are incorrect.")]
        [InlineData("FABRIKAM", "secret", "alice", "Domain server with name:FABRIKAM could not be contacted. Either the server is down or domain name is incorrect. ")]
        [InlineData("CONTOSO", "secret", "", "username is required and cannot be left empty.")]
        public void TestConnectionFailsWithTheReason(string domain, string password, string username, string reason)
        {
            var response = Call("TestConnection", "<testconnection><wsdl>" + Wsdl + "</wsdl></testconnection>",
                "<authInfo><domain>" + domain + "</domain><password>" + password + "</password><username>" + username + "</username></authInfo>");

            Assert.Equal("false", (string) response.Element("success"));
            Assert.StartsWith("AUTHENTICATION ERROR: Test connection failed. Reason: " + reason, (string) response.Element("message"));
        }

        [Fact]
        public void EveryRouteRefusesAnotherRoutesBody()
        {
            // A testconnection body sent to the Operations route is refused by the root-element
            // check.
            var response = Call("Operations", "<testconnection><wsdl>" + Wsdl + "</wsdl></testconnection>");

            Assert.Equal("false", (string) response.Element("success"));
            Assert.Equal("Unexpected request body received. Expected request body root element is: \"operations\" " +
                         "while received request body root element was \"testconnection\".", (string) response.Element("message"));
        }

        [Fact]
        public void AnErrorOutsideTheItemsFailsTheCall()
        {
            // Without a body element, the error arises outside the items, so the host answers 500.
            // Output is read asynchronously, so the log line is polled for.
            var error = Assert.Throws<WebException>(() => Started.Post("Operations", "<Request>" + Alice + "</Request>"));

            Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse) error.Response).StatusCode);
            _started.Host.WaitUntil(() => _started.Host.Output.Contains("Error occurred during processing: "));
        }
    }
}
