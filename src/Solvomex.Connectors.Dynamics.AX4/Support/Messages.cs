/*
 * Holds the user-facing and log texts as public string fields on one eagerly created shared
 * instance, reached through Messages.Instance. The fields are writable, so a change made through
 * the instance is seen by every caller.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    internal class Messages
    {
        public static readonly Messages Instance;

        static Messages()
        {
            Instance = new Messages();
        }

        private Messages()
        {
        }

        /// <summary>
        /// RefreshCacheFailed and RefreshCacheSuccess below carry the same texts as these two.
        /// </summary>
        public string WsdlsFailed = "Creation of wsdlkey failed.";
        public string WsdlsSuccess = "Creation of wsdlkey was successful.";
        public string OperationFailed = "Extraction of service info failed.";
        public string OperationSuccess = "Extraction of service info was successful.";
        public string EndPointNull = "EndpointProperty is null.";

        /// <summary>
        /// {0} takes the number of proxies to be created.
        /// </summary>
        public string ProxyCountMessageFormatForOperation = "Total {0} service proxy " +
                                                            " will be created.";

        /// <summary>
        /// {0} takes the number of operations given.
        /// </summary>
        public string OperationCountMessageFormatForOperationSchema = "Total {0} service operations are specified.";

        /// <summary>
        /// {0} takes the number of proxies to be refreshed.
        /// </summary>
        public string ProxyCountMessageFormatForRefreshCache = "Total {0} service proxy " +
                                                               " will be refreshed.";

        /// <summary>
        /// {0} takes the number of operations to run.
        /// </summary>
        public string ExecuteCountMessageFormatForExecuteOperation = "Total {0} service operation will be executed.";
        /// <summary>
        /// Ends in a newline. RaiseError appends the exception message right after it.
        /// </summary>
        public string ErrorOccurred = "An error occurred while performing the operation.\n";
        /// <summary>
        /// ValidateRequest appends the remote address directly after the trailing space.
        /// </summary>
        public string ForbiddenIPMessage = "Request recieved from forbidden ip: ";
        /// <summary>
        /// LogRequest appends the serialized request body after the newline.
        /// </summary>
        public string MessageReceived = "Request Received:\n";

        public string NoWSDLContentOrEndpointSpecifiedForCreateError =
            "DATA ERROR: No WSDL content or endpoint specified.";

        public string NotInitialized = "Not initialized.";
        public string OperationSuccessful = "Operation successful.";
        /// <summary>
        /// {0} is the expected root element name and {1} the received one.
        /// </summary>
        public string UnexpectedRequestBody = "Unexpected request body received. " +
                                              "Expected request body root element is: \"{0}\" " +
                                              "while received request body root element was \"{1}\".";

        public string ExecuteOperationSuccess = "Operation was successfully executed.";
        public string ExecuteOperationFailed = "Operation failed to execute.";

        public string OperationSchemaFailed = "Extraction of opeartion schema failed";
        public string OperationSchemaSuccess = "Extraction of opeartion schema info was successful.";

        public string RefreshCacheFailed = "Creation of wsdlkey failed.";
        public string RefreshCacheSuccess = "Creation of wsdlkey was successful.";
        public string NoWSDLEndpointSpecifiedForRefreshCache = "DATA ERROR : NO WSDL endpoint specified.";

        public string NoWSDLKeySpecifiedForOperations = "DATA ERROR : NO WSDL endpoint specified.";

        public string NoOperationSpecifiedForOperationSchema = "DATA ERROR : NO Operation parameters specified.";
        public string ConnectionPreVerificationMessage = "Connection details will now be verified.";

        public string TestConnectionFailed = "AUTHENTICATION ERROR: Test connection failed.";
        public string TestConnectionSuccessful = "Test connection was successful.";
        public string TestConnectionRequestValidationError = "Error while validating request.";
        /// <summary>
        /// Starts with a space so it can be appended directly after a failure message.
        /// </summary>
        public string TestConnectionFailureReason = " Reason: ";

        /// <summary>
        /// {0} is the domain from AuthInfo. TestConnection then appends a space and the underlying
        /// error message.
        /// </summary>
        public string InvalidDomainNameError = "Domain server with name:{0} could not be contacted. "+
                                              "Either the server is down or domain name is incorrect.";

        /// <summary>
        /// {0} names the missing parameter, for example "Username is required and cannot be left
        /// empty."
        /// </summary>
        public string ParamCannotBeEmptyFormat = "{0} is required and cannot be left empty.";
        /// <summary>
        /// Thrown when domain validation rejects the username and password pair.
        /// </summary>
        public string InvalidWindowsCredentials = "Invalid credentials provided. Either the username, " +
                                                  "or the password, or both are incorrect.";
        /// <summary>
        /// {0} is the requested service name, filled in by the AXFacade indexer when the name is
        /// absent from ServiceTypes.
        /// </summary>
        public string ServiceNotDefined = "'{0}' service is not defined at the specified WSDL endpoint.";
    }
}
