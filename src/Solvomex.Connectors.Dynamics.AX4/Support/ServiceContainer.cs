/*
 * Builds, compiles and loads a dynamic SOAP client proxy assembly for one WSDL key, then indexes
 * its client classes as ServiceDetails. The first constructor takes a CodeDom unit for the service
 * and adds a Config_<key> class holding the WSDL URL. It compiles a temporary assembly, reflects
 * over its client classes to add one parameter wrapper class per method, then compiles again into
 * <key>.dll. The second constructor only loads that dll. Both end in Init, which fetches the
 * service metadata and fills Services and ServiceTypes. The Assembly property is the state they
 * share: each compile replaces it, and the wrapper step and Init read it.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using AuthInfo = Solvomex.Connectors.Dynamics.AX4.Authentication.AuthInfo;

namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    public class ServiceContainer
    {
        /// <summary>
        /// Maps each imported contract name to the imported endpoints whose contract has that name;
        /// rebuilt by each ExtractEndpoints call.
        /// </summary>
        private Dictionary<string, IEnumerable<ServiceEndpoint>> _endpointsForContracts;

        /// <summary>
        /// Writes &lt;key&gt;_temp.cs and &lt;key&gt;_temp.dll, then &lt;key&gt;.cs and
        /// &lt;key&gt;.dll, into the proxy directory, overwriting files left by an earlier run. The
        /// unit is changed in place, so the config class added before the first compile is still
        /// there for the second. A blank key, a blank endpoint or a null unit throws
        /// ArgumentNullException before any file is touched.
        /// </summary>
        public ServiceContainer(CodeCompileUnit codeCompileUnit, string key, string wsdlEndpoint, AuthInfo authInfo)
        {
            WSDLkey = key;
            AuthInfo = authInfo;
            if(string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException("key");
            if(string.IsNullOrWhiteSpace(wsdlEndpoint))
                throw new ArgumentNullException("wsdlEndpoint");
            if(codeCompileUnit == null)
                throw new ArgumentNullException("codeCompileUnit");

            // Get Solvomex bin directory
            // Since bin\Proxy would be considered as a private bin path, effectively allowing the runtime engine to find the class
            // So that using std assembly loading mechanism would work.
            string entryAssemblyLocation = Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath);
            // An unset ProxyAssemblyLocation setting leaves the path as the entry assembly's own
            // directory; a relative setting is resolved under that directory.
            string proxyDirPath = Path.Combine(entryAssemblyLocation, ConfigurationManager.AppSettings["ProxyAssemblyLocation"] ?? "");
            try
            {
                if (!Directory.Exists(proxyDirPath)) Directory.CreateDirectory(proxyDirPath);
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception whose message is the inner exception's message
                // when there is one, otherwise the original message.
                throw new Exception(e.InnerException == null ? e.Message : e.InnerException.Message);
            }

            string proxyAssemblyLocation = Path.Combine(proxyDirPath, key + "_temp.dll");

            // Inject configuration class to codeCompileUnit
            InjectConfigurationClass(codeCompileUnit, wsdlEndpoint);

            // Generate temporary .cs file for dynamic proxy.
            string proxySourceCodeLocation = Path.Combine(proxyDirPath, key + "_temp.cs");
            // The source file is written from the same unit the next line compiles; the compile
            // works from the unit, not from this file.
            GenerateProxySourceCode(codeCompileUnit, proxySourceCodeLocation);

            // Compiling sets Assembly to the temporary assembly. The wrapper injection below
            // reflects over it to learn each client method's parameters, so the wrappers cannot be
            // built before this step.
            CreateProxyAssembly(codeCompileUnit, proxyAssemblyLocation);

            // Construct and Inject AX parameter wrappers
            InjectParameterWrappers(codeCompileUnit, Assembly);
            // Second round: the unit now also holds the wrapper classes, and this compile replaces
            // Assembly with the final <key>.dll that the second constructor loads by name.
            proxySourceCodeLocation = Path.Combine(proxyDirPath, key + ".cs");
            GenerateProxySourceCode(codeCompileUnit, proxySourceCodeLocation);
            proxyAssemblyLocation = Path.Combine(proxyDirPath, key + ".dll");
            CreateProxyAssembly(codeCompileUnit, proxyAssemblyLocation);
            // Init runs against the final assembly, so ServiceDetails can find each
            // <Type>_<method>_Params wrapper in it.
            Init();
        }

        /// <summary>
        /// Loads the &lt;key&gt;.dll that a run of the first constructor left in the proxy
        /// directory. Nothing is compiled, and a missing file makes LoadFrom throw. Unlike the
        /// other constructor, this one does not check key for blanks.
        /// </summary>
        public ServiceContainer(string key, AuthInfo authInfo, bool wsdlChanged)
        {
            AuthInfo = authInfo;
            WSDLkey = key;
            WSDLChanged = wsdlChanged;

            // Check for the dynamic proxy dlls and compiling the srcs
            string entryAssemblyLocation = Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath);
            string proxyDirPath = Path.Combine(entryAssemblyLocation, ConfigurationManager.AppSettings["ProxyAssemblyLocation"] ?? "");
            string proxyAssemblyLocation = Path.Combine(proxyDirPath, key + ".dll");
            // Don't use LoadFile since mixed assemblies would require to be loaded in ExecuteAssembly Context.
            Assembly = Assembly.LoadFrom(proxyAssemblyLocation);

            // Initialize members..interrogate the Assembly generate method infos and Parameters.
            Init();
        }

        #region Public properties

        private Assembly Assembly { get; set; }
        public AuthInfo AuthInfo { get; set; }

        /// <summary>
        /// For example, key Sales gives Config_Sales. The class sits in the global namespace, so
        /// Assembly.GetType and CreateInstance find it by this bare name.
        /// </summary>
        private string ConfigClassName { get
        {
            return "Config_" + WSDLkey;
        } }

        private string MetadataUrlFieldName
        {
            get { return "MetadataUrl"; }
        }

        public IDictionary<Type, ServiceDetails> Services { get; private set; }
        public IDictionary<string, Type> ServiceTypes { get; private set; }
        public bool WSDLChanged { get; set; }
        private Uri WSDLEndPoint
        {
            get
            {
                // Gets the URL by creating the config class and reading its MetadataUrl field;
                // this throws if Assembly is not set yet or lacks the class.
                Type configType = Assembly.GetType(ConfigClassName);
                object instance = Activator.CreateInstance(configType);
                return configType.GetField(MetadataUrlFieldName).GetValue(instance) as Uri;
            }
        }
        public string WSDLkey { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Compiles the unit directly to proxyAssemblyLocation, referencing the listed framework
        /// assemblies and the unit's own references, and makes the result the current Assembly.
        /// </summary>
        private void CreateProxyAssembly(CodeCompileUnit codeCompileUnit, string proxyAssemblyLocation)
        {
            CodeDomProvider codeDomProvider = CodeDomProvider.CreateProvider("CSharp");
            string[] dependentAssemblyLocations = new[]
            {
                "System.Web.Services.dll",
                "System.Xml.dll",
                "System.dll",
                "System.ServiceModel.dll",
                "System.Runtime.Serialization.dll",
            };

            CompilerParameters cpara = new CompilerParameters(dependentAssemblyLocations, proxyAssemblyLocation);
            CompilerResults compilerResults = codeDomProvider.CompileAssemblyFromDom(cpara, codeCompileUnit);
            // Only errors fail the build; Errors also lists warnings, which are let through.
            if (compilerResults.Errors.HasErrors) throw new Exception("Compilation error while generating assembly for dynamic proxy.");
            Assembly = compilerResults.CompiledAssembly;
        }

        /// <summary>
        /// Downloads the metadata with HTTP GET from the WSDL URL held in the config class, using
        /// the AuthInfo user, password and domain as HTTP credentials, so AuthInfo must be set.
        /// Each imported contract name then maps to the endpoints of that contract, or to an empty
        /// list when none match.
        /// </summary>
        private void ExtractEndpoints()
        {
            // The exchange binding itself has no security. Its message and buffer limits are
            // raised to int.MaxValue so that large metadata sets fit.
            WSHttpBinding mexbinding = new WSHttpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue
                // Maximum Response Code would be left with default as of this writing
            };

            // Follows referenced metadata documents with no cap on how many, so schemas imported
            // by the WSDL are fetched as well.
            MetadataExchangeClient client = new MetadataExchangeClient(mexbinding)
            {
                ResolveMetadataReferences = true,
                MaximumResolvedReferences = int.MaxValue,
                HttpCredentials = new NetworkCredential(AuthInfo.Username, AuthInfo.Password, AuthInfo.Domain)
            };

            MetadataSet mds = client.GetMetadata(WSDLEndPoint, MetadataExchangeClientMode.HttpGet);
            WsdlImporter wsdl = new WsdlImporter(mds);
            var contracts = wsdl.ImportAllContracts();
            var endpoints = wsdl.ImportAllEndpoints();

            _endpointsForContracts = new Dictionary<string, IEnumerable<ServiceEndpoint>>();
            foreach (ContractDescription contract in contracts)
            {
                _endpointsForContracts[contract.Name] =
                    endpoints.Where(se => se.Contract.Name == contract.Name).ToList();
            }
        }

        /// <summary>
        /// Writes the unit as C# source with C-style braces, each on its own line, replacing any
        /// file already at the path. "C#" and "CSharp" are both accepted provider names. The using
        /// block closes the writer and the file.
        /// </summary>
        private void GenerateProxySourceCode(CodeCompileUnit codeCompileUnit, string proxySourceCodeLocation)
        {
            // Generate the code as string from CodeDom (obtained from metadata)
            CodeGeneratorOptions options = new CodeGeneratorOptions
            {
                BracingStyle = "C"
            };

            CodeDomProvider codeDomProvider = CodeDomProvider.CreateProvider("C#");
            using (IndentedTextWriter tw = new IndentedTextWriter(new StreamWriter(proxySourceCodeLocation)))
            {
                codeDomProvider.GenerateCodeFromCompileUnit(codeCompileUnit, tw, options);
            }
        }

        /// <summary>
        /// Both maps are reset first, so if ExtractEndpoints throws they are left empty rather than
        /// holding stale entries.
        /// </summary>
        private void Init()
        {
            Services = new Dictionary<Type, ServiceDetails>();
            ServiceTypes = new Dictionary<string, Type>();
            ExtractEndpoints();

            // Dynamicall compiled assemblies have the appropriate bindings set to wsdl url.
            // only check types on the assembly that are a SoapHttpClientProtocol and have public bindable methods.
            var filteredTypes = Assembly.GetTypes()
                .Where(t => t.IsClass && t.BaseType == typeof(SoapHttpClientProtocol)).Where(
                    type => type.GetMethods().Any());

            foreach (Type type in filteredTypes)
            {
                // Each service creates its own config instance, but all of them read the same
                // MetadataUrl, so every ServiceDetails gets the WSDL URL as its endpoint address.
                object config = Assembly.CreateInstance(ConfigClassName);
                FieldInfo metadataurl_field = config.GetType().GetField(MetadataUrlFieldName);
                string metadataurl = metadataurl_field.GetValue(config).ToString();
                EndpointAddress endpoint = new EndpointAddress(metadataurl);
                Services[type] = new ServiceDetails(type, endpoint);
                // Keyed by the lower-cased name for case-insensitive lookup; for example,
                // SalesOrderService is stored under salesorderservice. Of two names that differ
                // only in case, the later one is kept.
                ServiceTypes[type.Name.ToLowerInvariant()] = type;
            }
        }

        // Injecting configuration class into source code compile unit
        // Result -> { class Name... {  MetadataUrl = new System.Uri("actual wsdl url") } }
        private void InjectConfigurationClass(CodeCompileUnit codeCompileUnit, string metadataUrl)
        {
            CodeNamespace globalNamespace = new CodeNamespace(); //Global namespace
            CodeTypeDeclaration type = new CodeTypeDeclaration(ConfigClassName)
            {
                IsClass = true,
                Attributes = MemberAttributes.Public
            };
            // The initializer becomes new System.Uri("...") on a public instance field. The URL
            // string is therefore parsed only when the config class is instantiated, not while
            // compiling.
            CodeMemberField bindingField = new CodeMemberField(typeof(Uri), MetadataUrlFieldName);
            bindingField.Attributes = MemberAttributes.Public;
            bindingField.InitExpression = new CodeObjectCreateExpression(typeof(Uri), new CodePrimitiveExpression(metadataUrl));

            type.Members.Add(bindingField);
            globalNamespace.Types.Add(type);
            // A namespace with no name places Config_<key> in the global namespace.
            codeCompileUnit.Namespaces.Add(globalNamespace);
        }

        /// <summary>
        /// For a client class SalesOrderService with method create(a, b), this adds class
        /// SalesOrderService_create_Params : IParameterWrapper with public fields a and b and a
        /// Parameters getter returning new object[]{ a, b }. The name pattern must match the one
        /// ServiceDetails.ExtractMethodInfo looks up.
        /// </summary>
        private void InjectParameterWrappers(CodeCompileUnit codeCompileUnit, Assembly assembly)
        {
            // Include the AX dynamic parameter wrapper classes
            CodeNamespace globalNamespace = new CodeNamespace();

            // Class that defines the parameter wrappers
            // All inputs of AX service call are stored in the arrays of type object in the following format
            // "paraName"
            // Object o = value of that parameter.
            var filteredTypes = assembly.GetTypes()
                .Where(t => t.IsClass && t.BaseType == typeof(SoapHttpClientProtocol)).Where(
                    type => type.GetMethods().Any());
            foreach (Type type in filteredTypes)
            {
                // Generate ParameterWrapper classes
                var paramWrapperMethodInfos = type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)
                    .ToList();
                foreach (MethodInfo methodInfo in paramWrapperMethodInfos)
                {
                    // Adding interface to the class declaration
                    var parameterWrapper = new CodeTypeDeclaration(
                        type.Name + "_" + methodInfo.Name + "_Params")
                    {
                        IsClass = true,
                        Attributes = MemberAttributes.Public
                    };

                    //Defines the interface that handle all requests.
                    parameterWrapper.BaseTypes.Add(new CodeTypeReference(typeof(IParameterWrapper)));
                    var xmlRootAttribute =
                        new CodeAttributeDeclaration(new CodeTypeReference(typeof(XmlRootAttribute)));
                    // Emitted as a raw snippet argument, this names the XML root element
                    // Parameters when a wrapper is serialized.
                    xmlRootAttribute.Arguments.Add(
                        new CodeAttributeArgument(new CodeSnippetExpression("(\"Parameters\")")));

                    parameterWrapper.CustomAttributes.Add(xmlRootAttribute);

                    var parameterInitializeExpression = new StringBuilder("new object[]{ ");

                    methodInfo.GetParameters().ToList().ForEach
                        (p =>
                        {
                            // One public field per method parameter, with the same name and type,
                            // so each argument becomes its own element in the wrapper's XML.
                            var field = new CodeMemberField(p.ParameterType, p.Name)
                            {
                                Attributes = MemberAttributes.Public
                            };
                            parameterWrapper.Members.Add(field);
                            parameterInitializeExpression.Append(p.Name);
                            parameterInitializeExpression.Append(", ");
                        });
                    // For parameters a and b the builder holds "new object[]{ a, b, "; removing
                    // the last two characters and appending " }" gives "new object[]{ a, b }".
                    // With no parameters nothing is removed, and the result is an empty array
                    // initializer.
                    if (methodInfo.GetParameters().Length > 0)
                        parameterInitializeExpression.Remove(parameterInitializeExpression.Length - 2, 2);
                    parameterInitializeExpression.Append(" }");

                    // Set the values of the property to the values of the other params
                    var codeMemberProperty = new CodeMemberProperty
                    {
                        HasGet = true,
                        HasSet = false,
                        Name = "Parameters",
                        Type = new CodeTypeReference(typeof(object[])),
                    };
                    // The getter builds a fresh array on each call, in the method's parameter
                    // order.
                    codeMemberProperty.GetStatements.Add(new CodeMethodReturnStatement(
                                                            new CodeSnippetExpression(
                                                               parameterInitializeExpression.ToString())));
                    codeMemberProperty.Attributes = MemberAttributes.Public;

                    // XmlIgnore keeps the array out of the wrapper's XML, so only the fields are
                    // serialized.
                    codeMemberProperty.CustomAttributes.Add(new CodeAttributeDeclaration(
                        new CodeTypeReference(typeof(XmlIgnoreAttribute))));
                    parameterWrapper.Members.Add(codeMemberProperty);
                    globalNamespace.Types.Add(parameterWrapper);
                }

            }
            // Adds the location of the assembly running this code to the unit's references, so the
            // second compile can resolve the types the wrappers name from it.
            codeCompileUnit.ReferencedAssemblies.Add(System.Reflection.Assembly.GetExecutingAssembly().Location);
            codeCompileUnit.Namespaces.Add(globalNamespace);
        }
        #endregion
    }
}
