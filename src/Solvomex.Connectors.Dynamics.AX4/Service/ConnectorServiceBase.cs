/*
 * Shared groundwork for the service operations: debug logging of incoming requests, turning
 * exceptions into logged failures, and a caller check. The check accepts requests from one of this
 * host's own addresses or from loopback. The host's address list is resolved through DNS once and
 * kept in a static field that all instances share. Request logging writes only the body, so
 * credentials and proxy settings in the request stay out of the log.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Xml.Serialization;
using Solvomex.Connectors.Dynamics.AX4.Requests;
using Solvomex.Connectors.Dynamics.AX4.Support;

namespace Solvomex.Connectors.Dynamics.AX4.Service
{
    public class ConnectorServiceBase : LogBase
    {
        /// <summary>
        /// Filled on first access without a lock and never refreshed, so address changes after that
        /// are not seen.
        /// </summary>
        private static List<IPAddress> ipAddresses;

        private static List<IPAddress> IPAddresses
        {
            get
            {
                if (ipAddresses == null)
                {
                    string hostName = Dns.GetHostName();
                    ipAddresses = Dns.GetHostEntry(hostName).AddressList.ToList();
                }

                return ipAddresses;
            }
        }

        /// <summary>
        /// Logs the prefixed message, then throws a new plain Exception with that text. The
        /// original exception is not attached as inner.
        /// </summary>
        public void RaiseError(Exception exception)
        {
            var message = Messages.Instance.ErrorOccurred + exception.Message;
            Log.Error(message);
            throw new Exception(message);
        }

        protected void LogRequest(Request request)
        {
            try
            {
                // The text is only built when debug is enabled, but it is written at Info level.
                if (Log.Logger.IsEnabledFor(log4net.Core.Level.Debug))
                {
                    var builder = new StringBuilder();
                    try
                    {
                        // Copies only the body, which keeps AuthInfo out of the log. The copy's
                        // constructor still adds an empty ProxyConnectionInfo.
                        var loggedRequest = request == null ? null : new Request { Body = request.Body };
                        var serializer = new XmlSerializer(typeof(Request));
                        var writer = new StringWriter(builder);
                        serializer.Serialize(writer, loggedRequest);
                    }
                    catch (Exception exception)
                    {
                        // A serialization failure is appended to the log text instead of stopping
                        // the request.
                        builder.Append("Error while serializing request." + exception);
                    }

                    Log.Info(Messages.Instance.MessageReceived + builder);
                }
            }
            catch (Exception exception)
            {
                // If logging itself fails, the error goes to the Windows event log and the request
                // carries on.
                EventLog.WriteEntry("Solvomex",
                    "Erro in AX REST Service while writing log." + exception);
            }
        }

        /// <summary>
        /// Returns true when the caller passes the address check. The Unauthorized
        /// WebFaultException thrown below is caught by the catch here too, so callers get false
        /// rather than the fault.
        /// </summary>
        protected bool ValidateRequest(Request request)
        {
            try
            {
                var incomingContext = OperationContext.Current;
                var incomingMessageProperty = incomingContext.IncomingMessageProperties;

                var endpointProperty = incomingMessageProperty[RemoteEndpointMessageProperty.Name]
                                       as RemoteEndpointMessageProperty;
                Validation.Assert(endpointProperty != null, Messages.Instance.EndPointNull);
                var requestIP = endpointProperty.Address;
                // Tries IPv6 entries first, then IPv4. Matching compares exact strings, so the
                // remote address must have the same text form that IPAddress.ToString produces.
                var deploymentIP = IPAddresses.Find(ip => ip.AddressFamily == AddressFamily.InterNetworkV6 && ip.ToString().Equals(requestIP)) ??
                                   IPAddresses.Find(ip => ip.AddressFamily == AddressFamily.InterNetwork && ip.ToString().Equals(requestIP));

                IPAddress parsedRequestIP;
                // Any loopback form, such as ::1, passes even when it is absent from the host
                // list. An unparsable address just counts as not loopback.
                var isLoopback = IPAddress.TryParse(requestIP, out parsedRequestIP) && IPAddress.IsLoopback(parsedRequestIP);

                if (deploymentIP == null && requestIP != "127.0.0.1" && !isLoopback)
                {
                    var message = Messages.Instance.ForbiddenIPMessage + requestIP;
                    Log.Info(message);

                    // When SuppressIPCheck is "true" in any letter case, the forbidden address is
                    // still logged but the request goes through.
                    var suppressIPCheck = ConfigurationManager.AppSettings["SuppressIPCheck"];
                    if (suppressIPCheck == null
                        || !suppressIPCheck.Equals("true",
                        StringComparison.InvariantCultureIgnoreCase))
                        throw new WebFaultException( HttpStatusCode.Unauthorized);
                }
                return true;
            }
            catch (Exception exception)
            {
                Log.Error("Error:" + exception.Message);
            }
            return false;
        }
    }
}
