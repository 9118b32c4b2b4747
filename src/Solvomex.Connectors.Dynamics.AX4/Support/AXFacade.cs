/*
 * Single shared entry point for reaching AX services through generated proxies. Init stores
 * credentials on the instance. RefreshCache and TestConnection throw until Init has run.
 * FetchServices does not check and uses whatever credentials are stored, possibly none. The
 * indexer instead takes credentials per call and finds one service's details by name in the proxy
 * container the engine builds for an endpoint. TestConnection first validates the credentials
 * against the domain, then downloads the service metadata, and reports any failure as an
 * AuthenticationException.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Net;
using System.Security.Authentication;
using System.ServiceModel;
using System.ServiceModel.Description;
using Solvomex.Connectors.Dynamics.AX4.Authentication;

namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    internal class AXFacade
    {
        /// <summary>
        /// Set by Init and never cleared. Because the instance is shared, a later Init replaces the
        /// credentials for every caller.
        /// </summary>
        private bool _initialized;

        private AXFacade()
        {
        }

        private AuthInfo AuthInfo { get; set; }

        static AXFacade()
        {
            Instance = new AXFacade();
        }

        #region Properties

        public static AXFacade Instance;

        /// <summary>
        /// Looks up in two steps: service name to proxy type through ServiceTypes, then type to
        /// details through Services. Each miss throws naming the service or type.
        /// </summary>
        public ServiceDetails this[string endpoint, string serviceName, AuthInfo authInfo, bool refresh]
        {
            get
            {
                ServiceContainer proxyContainer = ServiceEngine.Instance.GenerateProxy(endpoint, authInfo, refresh);
                if (proxyContainer == null)
                    throw new Exception("Proxy could not be generated. Endpoint: " + endpoint);

                if (!proxyContainer.ServiceTypes.ContainsKey(serviceName))
                    throw new Exception(String.Format(Messages.Instance.ServiceNotDefined, serviceName));

                Type serviceType = proxyContainer.ServiceTypes[serviceName];
                if (serviceType == null)
                    throw new Exception("Service type not found for service:" + serviceName);

                if (!proxyContainer.Services.ContainsKey(serviceType))
                    throw new Exception("Service not found for type:" + serviceType);

                // Writes the container's WSDLChanged flag onto the details object held in the
                // container itself before returning that same object.
                proxyContainer.Services[serviceType].WSDLChanged = proxyContainer.WSDLChanged;
                return proxyContainer.Services[serviceType];
            }
        }

        #endregion

        #region Methods

        public IDictionary<Type, ServiceDetails> FetchServices(string endpoint)
        {
            string wsdlEndpoint = endpoint.EndsWith("?wsdl") ? endpoint : endpoint + "?wsdl";
            var serviceContainer = ServiceEngine.Instance[wsdlEndpoint, AuthInfo];
            return serviceContainer.Services;
        }

        public void Init(AuthInfo authInfo)
        {
            AuthInfo = authInfo;
            _initialized = true;
        }

        public string RefreshCache(string endpoint)
        {
            if (!_initialized)throw new Exception(Messages.Instance.NotInitialized);

            string wsdlEndpoint = endpoint.EndsWith("?wsdl") ? endpoint : endpoint + "?wsdl";
            var serviceContainer = ServiceEngine.Instance.RefreshCache(wsdlEndpoint, AuthInfo);
            // Callers get back only the WSDL key of the refreshed container.
            return serviceContainer.WSDLkey;
        }

        public void TestConnection(string endPoint)
        {
            if (!_initialized) throw new Exception(Messages.Instance.NotInitialized);

            string wsdlEndpoint = endPoint.EndsWith("?wsdl") ? endPoint : endPoint + "?wsdl";

            try
            {
                // Credentials are checked before any HTTP traffic, so bad credentials fail without
                // contacting the endpoint.
                VerifyWindowsCredentials();
                DownloadMetadata(wsdlEndpoint);
            }
            catch (PrincipalServerDownException principalServerDownException)
            {
                // An unreachable domain controller is reported with the domain name, a space, and
                // the inner cause if there is one.
                var msg = string.Format(Messages.Instance.InvalidDomainNameError, AuthInfo.Domain);
                msg += " ";
                msg += principalServerDownException.InnerException != null
                           ? principalServerDownException.InnerException.Message
                           : principalServerDownException.Message;
                throw new AuthenticationException(msg);
            }
            catch( Exception exception)
            {
                // Every other failure, including the AuthenticationException from
                // VerifyWindowsCredentials, is rewrapped. The inner exception's message is kept if
                // present, otherwise the exception's own.
                var msg = exception.InnerException != null ? exception.InnerException.Message : exception.Message;
                throw new AuthenticationException(msg);
            }
        }

        #endregion

        #region Private Methods

        private void DownloadMetadata(string wsdlEndpoint)
        {
            // Size and reference limits are raised to their maximum so large WSDLs with many
            // imports are not cut off. The operation timeout is unlimited in practice:
            // TimeSpan.MaxValue would be, but Mono's HTTP channel takes the timeout as int
            // milliseconds and throws ArgumentOutOfRangeException for it.
            var httpBinding = new WSHttpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
            };

            // Follows all imports and references over HTTP GET, authenticating as the stored user.
            MetadataExchangeClient client = new MetadataExchangeClient(httpBinding)
                                                {
                                                    ResolveMetadataReferences = true,
                                                    MaximumResolvedReferences = int.MaxValue,
                                                    OperationTimeout=TimeSpan.FromMilliseconds(int.MaxValue),
                                                    HttpCredentials = new NetworkCredential(AuthInfo.Username, AuthInfo.Password, AuthInfo.Domain)
                                                };
            client.GetMetadata(new Uri(wsdlEndpoint), MetadataExchangeClientMode.HttpGet);
        }

        private void VerifyWindowsCredentials()
        {
            var success = false;
            // Validates against the domain named in AuthInfo. The context is disposed before the
            // result is checked.
            using (var context = new PrincipalContext(ContextType.Domain, AuthInfo.Domain))
            {
                success= context.ValidateCredentials(AuthInfo.Username, AuthInfo.Password);
            }

            if (!success)
                throw new AuthenticationException(Messages.Instance.InvalidWindowsCredentials);
        }

        #endregion
    }
}
