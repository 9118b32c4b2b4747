namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    #region Using References

    using System;
    using System.CodeDom;
    using System.IO;
    using System.Net;
    using System.Web.Services.Description;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using Solvomex.Connectors.Dynamics.AX4.Authentication;

    #endregion

    /// <summary>
    /// Utility to parse WSDL
    /// </summary>
    internal class WSDLParser
    {
        public static readonly WSDLParser Instance = new WSDLParser();

        /// <summary>
        /// Initialize WSDL parser
        /// </summary>
        private WSDLParser()
        {
        }
    
        /// <summary>
        /// Create a service container for an endpoint using GenerateCSCodeForService()
        /// </summary>
        /// <param name="wsdlEndpoint">The URI endpoint of the WSDL file</param>
        /// <param name="key">A unique id assigned to the end point</param>
        /// <param name="authInfo">Authentication Info</param>
        /// <returns>Service Configuration</returns>
        public ServiceContainer GenerateProxy(string wsdlEndpoint, string key, AuthInfo authInfo)
        {
            // The endpoint string must be an absolute URI; a malformed or relative value throws
            // here before any request is made.
            CodeCompileUnit compileUnit = GenerateCSCodeForService(new Uri(wsdlEndpoint), authInfo);

            return new ServiceContainer(compileUnit, key, wsdlEndpoint, authInfo);
        }

        /// <summary>
        /// Generate CodeDom code for a service using an end point location and WSDL
        /// </summary>
        /// <param name="metadataAddress">The URI endpoint of the WSDL file</param>
        /// <param name="authInfo">Credentials used to read the WSDL</param>
        /// <returns></returns>
        private CodeCompileUnit GenerateCSCodeForService(Uri metadataAddress, AuthInfo authInfo)
        {
            var request = WebRequest.Create(metadataAddress);
            // The WSDL is fetched with the same username, password and domain later handed to the
            // container, so a protected endpoint is read under the user's account.
            request.Credentials = new NetworkCredential(authInfo.Username, authInfo.Password, authInfo.Domain);
            ServiceDescription serviceDescriptions;
            // The response is closed once read, even when it is no WSDL, so its connection is
            // freed for later calls to the host.
            using (var response = request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                // Only this one document is read; imported schemas or WSDL files it references are
                // not fetched here.
                serviceDescriptions = ServiceDescription.Read(responseStream);
            }
            var serviceDescriptionImporter = new ServiceDescriptionImporter();
            serviceDescriptionImporter.AddServiceDescription(serviceDescriptions, String.Empty, String.Empty);

            // Restricting to the Soap protocol makes the importer generate a SOAP client rather
            // than HTTP GET or POST bindings.
            serviceDescriptionImporter.ProtocolName = "Soap";
            serviceDescriptionImporter.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties;

            var closureCodeNamespace = new CodeNamespace();
            var closureCodeUnit = new CodeCompileUnit();
            closureCodeUnit.Namespaces.Add(closureCodeNamespace);

            // Import fills the namespace in place; the returned warnings are not checked, so a
            // partial import still yields a compile unit.
            serviceDescriptionImporter.Import(closureCodeNamespace, closureCodeUnit);

            return closureCodeUnit;
        }                
    }
}
