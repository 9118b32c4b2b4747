/*
 * Keeps one process-wide cache of generated service proxies. The cache key is an MD5 hex digest of
 * the XML-serialized endpoint string. When the UseWSDLContentforKeyGeneration setting is true, the
 * WSDL text fetched with the caller's credentials is appended before hashing. The indexer,
 * GenerateProxy and RefreshCache derive the key the same way and ask WSDLParser to build a proxy
 * when one is needed. Building is guarded by a check before and after taking a shared lock. With
 * WSDL content in the key, a changed WSDL produces a new key and so a new proxy.
 */
namespace Solvomex.Connectors.Dynamics.AX4.Support
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Net;
    using System.Security;
    using System.Security.Authentication;
    using System.Text;
    using System.Threading;

    using Solvomex.Connectors.Dynamics.AX4.Authentication;

    public class ServiceEngine
    {
        #region Fields

        /// <summary>
        /// The single shared instance. The private constructor stops any other instance being
        /// created.
        /// </summary>
        public static readonly ServiceEngine Instance = new ServiceEngine();

        /// <summary>
        /// Shared by all three entry points, so only one proxy is built at a time across the
        /// process.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Appended to every key input before hashing.
        /// </summary>
        private const string SALT = "<salt-placeholder>";

        #endregion Fields

        #region Constructors

        private ServiceEngine()
        {
        }

        #endregion Constructors

        #region Properties

        // Lookups run outside the lock while other threads add proxies, so the dictionary must be
        // safe for concurrent reads and writes.
        private readonly IDictionary<string, ServiceContainer> Proxies = new ConcurrentDictionary<string, ServiceContainer>();

        #region Indexer

        public ServiceContainer this[string endpoint, AuthInfo authInfo]
        {
            get
            {
                // A missing setting gives false, and text that is not a boolean throws
                // FormatException. When the setting is true, every lookup downloads the WSDL
                // before the cache is consulted.
                var delimitedHash = Convert.ToBoolean(ConfigurationManager.AppSettings["UseWSDLContentforKeyGeneration"]) ? this.Serialize(endpoint) + this.GetWSDLContent(authInfo, endpoint) : this.Serialize(endpoint);

                var hash = this.CreateMD5Hash(delimitedHash);

                // The first check skips the lock on a cache hit. The second check, inside the
                // lock, stops a thread that was waiting from building the same proxy again.
                if (!this.Proxies.ContainsKey(hash))
                {
                    lock (syncRoot)
                    {
                        if (!this.Proxies.ContainsKey(hash))
                        {
                            this.Proxies[hash] = WSDLParser.Instance.GenerateProxy(endpoint, hash, authInfo);
                            // Stamps the container with its own cache key.
                            this.Proxies[hash].WSDLkey = hash;
                        }
                    }
                }

                return this.Proxies[hash];
            }
        }

        #endregion Indexer

        #endregion Properties

        #region Methods

        public ServiceContainer GenerateProxy(string endpoint, AuthInfo authInfo, bool refresh)
        {
            // Appends "?wsdl" when it is missing, so "svc" and "svc?wsdl" give the same key here.
            // The indexer and RefreshCache do not add it, so they share entries with this method
            // only when given the identical string.
            var name = endpoint.EndsWith("?wsdl") ? endpoint : endpoint + "?wsdl";
            var delimitedHash = Convert.ToBoolean(ConfigurationManager.AppSettings["UseWSDLContentforKeyGeneration"]) ? this.Serialize(name) + this.GetWSDLContent(authInfo, name) : this.Serialize(name);
            var hash = this.CreateMD5Hash(delimitedHash);

            // With refresh set, a newly built proxy is marked WSDLChanged true. An entry that
            // already exists is returned unchanged, keeping its earlier flag.
            if (refresh)
            {
                if (!this.Proxies.ContainsKey(hash))
                {
                    lock (syncRoot)
                    {
                        if (!this.Proxies.ContainsKey(hash))
                        {
                            this.Proxies[hash] = WSDLParser.Instance.GenerateProxy(name, hash, authInfo);
                            this.Proxies[hash].WSDLkey = hash;
                            this.Proxies[hash].WSDLChanged = true;
                        }
                    }
                }
                return this.Proxies[hash];
            }
            else
            {
                var path = ConfigurationManager.AppSettings["ProxyAssemblyLocation"];
                var fullPath = Path.Combine(path, hash + ".dll");
                if (!this.Proxies.ContainsKey(hash))
                {
                    lock (syncRoot)
                    {
                        if (!this.Proxies.ContainsKey(hash))
                        {
                            // A proxy built on this path is marked WSDLChanged false.
                            this.Proxies[hash] = WSDLParser.Instance.GenerateProxy(name, hash, authInfo);
                            this.Proxies[hash].WSDLkey = hash;
                            this.Proxies[hash].WSDLChanged = false;
                        }
                    }
                    return this.Proxies[hash];
                }

                // When the key is already cached, a new ServiceContainer is constructed from the
                // key and the credentials rather than returning the cached entry.
                return new ServiceContainer(hash, authInfo, false);
            }
        }

        public ServiceContainer RefreshCache(string endpoint, AuthInfo authInfo)
        {
            var delimitedHash = Convert.ToBoolean(ConfigurationManager.AppSettings["UseWSDLContentforKeyGeneration"]) ? this.Serialize(endpoint) + this.GetWSDLContent(authInfo, endpoint) : this.Serialize(endpoint);

            var hash = this.CreateMD5Hash(delimitedHash);

            // Replaces any existing entry under the lock without checking. Readers outside the
            // lock see either the old container or the new one.
            lock (syncRoot)
            {
                this.Proxies[hash] = WSDLParser.Instance.GenerateProxy(endpoint, hash, authInfo);
                this.Proxies[hash].WSDLkey = hash;
                return this.Proxies[hash];
            }
        }
        
        private string CreateMD5Hash(string stringToEncrypt)
        {
            // Appends the salt, encodes the text as UTF-8, hashes it to 16 bytes, and writes each
            // byte as two uppercase hex digits. Every key is therefore 32 characters long; for
            // example, byte 10 becomes "0A".
            stringToEncrypt += SALT;
            var sb = new StringBuilder();
            var inputBytes = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);
            byte[] hash;
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                hash = md5.ComputeHash(inputBytes);
            }
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString(); 
        }

        private string GetWSDLContent(AuthInfo authInfo, string wsdlEndpoint)
        {
            var contents = string.Empty;
            try
            {
                var req = WebRequest.Create(wsdlEndpoint);
                req.Credentials = authInfo.Credentials;
                // int.MaxValue milliseconds leaves the request with no practical time limit.
                req.Timeout = int.MaxValue;

                using (var response = req.GetResponse())
                {
                    var stream = response.GetResponseStream();

                    using (var responseStream = new StreamReader(stream))
                    {
                        contents = responseStream.ReadToEnd();
                        
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Every failure here becomes an AuthenticationException, whether it comes from the
                // network, the server or an unset AuthInfo field read through Credentials. The
                // exception carries the message from one level in, plus the endpoint with "?wsdl"
                // removed.
                var exceptionMessage = exception.InnerException != null ? exception.InnerException.Message : exception.Message;
                var wsdlUrlPart = wsdlEndpoint.Replace("?wsdl", "");

                throw new AuthenticationException(exceptionMessage + " WSDL Url: " + wsdlUrlPart);
            }

            return contents;
        }

        private string Serialize(object instance)
        {
            // A string serializes to an XML declaration plus a string element, so the hash input
            // is that whole document rather than the bare endpoint.
            if (instance == null) 
                throw new Exception("Instance to be serialized cannot be null.");

            var ser = new System.Xml.Serialization.XmlSerializer(instance.GetType());
            var sb = new System.Text.StringBuilder();
            System.IO.StringWriter writer = new System.IO.StringWriter(sb);
            ser.Serialize(writer, instance);
            return sb.ToString();
        } 
        #endregion Methods
    }
}
