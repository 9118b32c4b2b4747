/*
 * Describes one generated SOAP client class: its name, its endpoint address and, for each public
 * method it declares, XML schemas for the matching parameter wrapper class and for the return
 * type. The constructor passes each method to ExtractMethodInfo, which finds the
 * <Type>_<method>_Params wrapper in the same assembly and hands it and the return type to Schemas.
 * Schemas exports a type's XML serialization schemas and points their imports at per-type .xsd
 * names. Instance later creates a live client of the class with the caller's credentials.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using AuthInfo = Solvomex.Connectors.Dynamics.AX4.Authentication.AuthInfo;

namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    public class ServiceDetails
    {
        /// <summary>
        /// ExtractMethodInfo works only from each MethodInfo and its declaring type, so it does not
        /// need ServiceType to be set first. An exception from Schemas for any method aborts the
        /// whole constructor.
        /// </summary>
        public ServiceDetails(Type type, EndpointAddress endpoint)
        {
            Name = type.Name;

            var methods = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public).ToList();

            Operations = new Dictionary<string, OperationDetails>();
            Endpoints = new Dictionary<string, IEnumerable<ServiceEndpoint>>();

            methods.ForEach(ExtractMethodInfo);
            ServiceType = type;
            ServiceEndpointAddress = endpoint;
        }

        public EndpointAddress ServiceEndpointAddress { get; set; }
        public IDictionary<string, IEnumerable<ServiceEndpoint>> Endpoints { get; set; }
        public string Name { get; set; }
        public IDictionary<string, OperationDetails> Operations { get; set; }
        public ServiceEndpoint ServiceEndpoint { get; set; }
        public Type ServiceType { get; private set; }
        public bool WSDLChanged { get; set; }

        public SoapHttpClientProtocol Instance(AuthInfo authInfo)
        {
            BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly);
            if (authInfo != null && !String.IsNullOrWhiteSpace(authInfo.Username))
            {
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;
                binding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
                binding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;
            }

            // Creates a new client through its parameterless constructor, looking the class up by
            // its simple Name in its own assembly.
            SoapHttpClientProtocol instance = (SoapHttpClientProtocol) ServiceType.Assembly.CreateInstance(Name);

            // Credentials are copied onto the client through reflection, and only when a user name
            // is given and AuthInfo supplies a credentials object; otherwise the client keeps its
            // defaults.
            if (authInfo != null && !String.IsNullOrWhiteSpace(authInfo.Username))
            {
                PropertyInfo credentialsProperty = ServiceType.GetProperty("Credentials");
                if (credentialsProperty != null && authInfo.Credentials != null)
                {
                    credentialsProperty.SetValue(instance, authInfo.Credentials, null);
                }
            }

            return instance;
        }

        /// <summary>
        /// Returns the schemas XmlSerializer uses for the type, the root element name and the first
        /// schema's target namespace. prefix only feeds the names given to schemas without a target
        /// namespace: for type T and prefix create these are T_create_0, T_create_1 and so on, in
        /// list order.
        /// </summary>
        public ParameterDetails Schemas(Type type, string prefix)
        {
            XmlReflectionImporter reflectionImporter = new XmlReflectionImporter();
            XmlSchemas schemas = new XmlSchemas();
            XmlSchemaExporter schemaExporter = new XmlSchemaExporter(schemas);
            XmlTypeMapping mapping = reflectionImporter.ImportTypeMapping(type);
            schemaExporter.ExportTypeMapping(mapping);

            Dictionary<string, XmlSchema> namespaceDict = new Dictionary<string, XmlSchema>();
            List<SchemaContainer> schemaDetails = new List<SchemaContainer>();

            // The set holds one schema per namespace. Both passes below walk this same list, so
            // they see the schemas in the same order.
            var schemata = schemas.ToList();

            int i = 0;
            string rootElement = string.Empty;
            
            // First pass: index every schema by its target namespace, or by its counter name when
            // it has none, and find the root element.
            schemata.ForEach(s =>
            {
                string tns = s.TargetNamespace;
                if (string.IsNullOrWhiteSpace(tns))
                {
                    tns = type.Name + "_" + prefix + "_" + i++;
                }

                // Ideally there will be only one element per s but for
                // certainity loop through all s's childs. 
                // As soon as element found set rootElment and exit loop.
                var schemaEnumerator = s.Items.GetEnumerator();
                while (schemaEnumerator.MoveNext())
                {
                    if (!(schemaEnumerator.Current is XmlSchemaElement))
                        continue;
                    XmlSchemaElement element = schemaEnumerator.Current as XmlSchemaElement;

                    // The first schema that has an element gives rootElement; later ones keep it.
                    if (rootElement == string.Empty)
                        rootElement = element.Name;
                    // Leaves the loop at this schema's first element. A schema holding only types
                    // or attributes contributes no root element.
                    break;
                }

                namespaceDict[tns] = s;
            });

            // The counter restarts so the second pass gives schemas the same names, in the same
            // order, as the first.
            i = 0;
            // The first schema's namespace, or an empty string when it has none, is reported as
            // the root namespace; an empty export would throw here.
            string rootNamespace = schemata[0].TargetNamespace ?? string.Empty;
            schemata.ForEach(s =>
            {
                var importsEnumerator = s.Includes.GetEnumerator();
                while (importsEnumerator.MoveNext())
                {
                    if (importsEnumerator.Current is XmlSchemaImport)
                    {
                        XmlSchemaImport import = importsEnumerator.Current as XmlSchemaImport;
                        // An import without a namespace names the schema keyed by its counter name.
                        // Throws KeyNotFoundException if an imported namespace was not exported in
                        // this same set.
                        string dependentTns = string.IsNullOrWhiteSpace(import.Namespace)
                            ? namespaceDict.Keys.First(k => string.IsNullOrWhiteSpace(namespaceDict[k].TargetNamespace))
                            : import.Namespace;
                        XmlSchema dependentSchema = namespaceDict[dependentTns];
                        // Example: an import of namespace a/b/Order for type T gets location
                        // T_Order.xsd. A counter name such as T_create_0 has no slash, is used
                        // whole, and gives T_T_create_0.xsd.
                        string[] splitTns = dependentTns.Split('/');
                        string rootName = splitTns[splitTns.Length - 1];
                        import.SchemaLocation = type.Name + "_" + rootName + ".xsd";
                    }
                }

                string tns = s.TargetNamespace;
                if (string.IsNullOrWhiteSpace(tns))
                {
                    tns = type.Name + "_" + prefix + "_" + i++;
                }
                // Each container's RootNamespace uses the same last-segment rule as the import
                // locations, so TypeName_RootNamespace.xsd is the name its importers point to.
                string[] splits = tns.Split('/');
                string rootNs = splits[splits.Length - 1];
                schemaDetails.Add(new SchemaContainer
                                      {
                                          XmlSchema = s,
                                          RootNamespace = rootNs,
                                          TypeName = type.Name
                                      });
            });

            return new ParameterDetails
                       {
                           Schemata = schemaDetails,
                           Type = type,
                           RootElement = rootElement,
                           RootNamespace = rootNamespace
                       };
        }

        #region Private methods

        /// <summary>
        /// Builds one OperationDetails per method, keyed by method name, so the later of two
        /// same-named methods replaces the earlier one. The wrapper is looked up by the name the
        /// container generated, for example SalesOrderService_create_Params; a bare-name lookup
        /// works because the wrappers sit in the global namespace.
        /// </summary>
        private void ExtractMethodInfo(MethodInfo m)
        {
            // Intermediate wrapper for params consisting of arrays.
            var parameterDetails = new Dictionary<string, ParameterDetails>();

            Debug.Assert(m.DeclaringType != null, "Declaring type should not be null.");
            string paramTypeName = m.DeclaringType.Name + "_" + m.Name + "_Params";
            Type paramType = m.DeclaringType.Assembly.GetType(paramTypeName);

            parameterDetails[paramTypeName] = Schemas(paramType, m.Name);

            // A void method gets null for all three return-type entries. Otherwise each entry
            // calls Schemas on the return type separately, with the method name as prefix.
            Operations[m.Name] = new OperationDetails
            {
                Parameters = parameterDetails,
                ReturnType = m.ReturnType,
                ReturnTypeSchemata = m.ReturnType == typeof(void)
                                         ? null
                                         : Schemas(m.ReturnType, m.Name).Schemata,
                ReturnTypeRootElement = m.ReturnType == typeof(void)
                                        ? null
                                        : Schemas(m.ReturnType, m.Name).RootElement,
                ReturnTypeRootNamespace = m.ReturnType == typeof(void)
                                        ? null
                                        : Schemas(m.ReturnType, m.Name).RootNamespace
            };
        }

        private void SetEndpointBindingParameter(ServiceEndpoint endpoint)
        {
            // Set the readerquotas for the complete typesystem
            // Typesystems can vary from code to code. Keeping shit INT MAX
            Type endPointType = endpoint.Binding.GetType();
            var parameters = new Dictionary<string, object>();
            parameters["MaxReceivedMessageSize"] = Int32.MaxValue;
            parameters["MaxBufferSize"] = Int32.MaxValue;

            foreach (var parameterKeyPair in parameters)
            {
                PropertyInfo prop = endPointType.GetProperty(parameterKeyPair.Key);
                prop.SetValue(endpoint.Binding, parameterKeyPair.Value, null);
            }

            PropertyInfo prop2 = endPointType.GetProperty("ReaderQuotas");
            XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas
            {
                MaxDepth = 32,
                MaxArrayLength = Int32.MaxValue,
                MaxBytesPerRead = Int32.MaxValue,
                MaxNameTableCharCount = Int32.MaxValue,
                MaxStringContentLength = Int32.MaxValue
            };

            prop2.SetValue(endpoint.Binding, quotas, null);

            endpoint.Binding.SendTimeout = endpoint.Binding.ReceiveTimeout
                = endpoint.Binding.OpenTimeout = endpoint.Binding.CloseTimeout = TimeSpan.MaxValue;
        }

        #endregion
    }
}
