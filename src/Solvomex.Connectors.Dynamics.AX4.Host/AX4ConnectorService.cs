/*
 * Runs a Windows service that hosts DynamicsAXConnectorService as a WCF web (REST) endpoint.
 * OnStart and OnContinue both call StartService, which builds a fresh WebServiceHost and stores it
 * in a shared static field. OnPause, OnStop and OnShutdown close whichever host that field holds
 * at the time. Every handler reads the host's first endpoint for logging, so the field must be set
 * before any handler other than OnStart or OnContinue runs.
 */
using System.ServiceModel.Web;
using System.ServiceProcess;
using Solvomex.Connectors.Dynamics.AX4.Service;
using Solvomex.Connectors.Dynamics.AX4.Support;
using log4net;

namespace Solvomex.Connectors.Dynamics.AX4.Host
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms685150(v=vs.85).aspx
    /// http://msdn.microsoft.com/en-us/library/zt39148a%28v=vs.110%29.aspx
    /// </summary>
    public class AX4ConnectorService : ServiceBase
    {
        /// <summary>
        /// One logger shared by all instances, named after this class.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Replaced on every StartService call, because a closed WCF host cannot be opened again;
        /// resuming after a pause therefore creates a new host rather than reopening the old one.
        /// </summary>
        private static WebServiceHost _axConnectorServiceHost;


        public AX4ConnectorService()
        {
            InitializeComponent();
            // Without this flag the service control manager never sends pause or continue
            // requests, so OnPause and OnContinue would never run.
            CanPauseAndContinue = true;
            CanShutdown = true;
            CanStop = true;
        }

        protected override void OnContinue()
        {
            Log.InfoFormat("Host at endpoint: {0} will be opened.", _axConnectorServiceHost.Description.Endpoints[0].ListenUri);
            StartService();
            Log.InfoFormat("Host at endpoint: {0} was opened due to service being resumed.", _axConnectorServiceHost.Description.Endpoints[0].ListenUri);
        }

        protected override void OnPause()
        {
            Log.InfoFormat("Host at endpoint: {0} will be stopped.", _axConnectorServiceHost.Description.Endpoints[0].ListenUri);

            _axConnectorServiceHost.Close();

            Log.InfoFormat("Host at endpoint: {0} was closed due to service being paused.", _axConnectorServiceHost.Description.Endpoints[0].ListenUri);
        }

        protected override void OnShutdown()
        {
            Log.InfoFormat("Host at endpoint: {0} will be closed.", _axConnectorServiceHost.Description.Endpoints[0].ListenUri);

            _axConnectorServiceHost.Close();

            Log.InfoFormat("Host at endpoint: {0} was closed due to service being stopped.", _axConnectorServiceHost.Description.Endpoints[0].ListenUri);
        }

        protected override void OnStart(string[] args)
        {
            StartService();

            // Logged only after StartService returns, since before that the field may still be
            // null.
            Log.InfoFormat("Host opened, ServiceEndpoint: {0}", _axConnectorServiceHost.Description.Endpoints[0].ListenUri);
        }

        protected override void OnStop()
        {
            Log.InfoFormat("Host at endpoint: {0} will be closed.", _axConnectorServiceHost.Description.Endpoints[0].ListenUri);

            _axConnectorServiceHost.Close();

            Log.InfoFormat("Host at endpoint: {0} was closed due to service being stopped.", _axConnectorServiceHost.Description.Endpoints[0].ListenUri);
        }

        private static void StartService()
        {
            _axConnectorServiceHost = new WebServiceHost(typeof (DynamicsAXConnectorService));

            // AddDefaultEndpoints creates one endpoint per base address configured for the service
            // type. Each endpoint gets the unknown-URI behavior before Open, because behaviors
            // added after opening are not applied.
            foreach (var endpoint in _axConnectorServiceHost.AddDefaultEndpoints())
            {
                endpoint.Behaviors.Add(new WcfUnkownUriEndpointBehavior());
            }

            _axConnectorServiceHost.Open();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "Solvomex Dynamics AX 4 REST Connector Service";
        }
        private System.ComponentModel.IContainer components = null;
    }
}
