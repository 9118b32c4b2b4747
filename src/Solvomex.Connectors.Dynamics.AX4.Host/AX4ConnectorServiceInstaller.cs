using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace Solvomex.Connectors.Dynamics.AX4.Host
{
    /// <summary>
    /// RunInstaller(true) lets InstallUtil find this class by reflection and run its installers
    /// during setup and uninstall.
    /// </summary>
    [RunInstaller(true)]
    public class AX4ConnectorServiceInstaller : Installer
    {
        private readonly ServiceProcessInstaller _serviceProcessInstaller;
        private readonly ServiceInstaller _installer;

        public AX4ConnectorServiceInstaller()
        {
            // This call is required by the Designer.
            InitializeComponent();

            // Instantiate installers for process and services.
            _serviceProcessInstaller = new ServiceProcessInstaller();
            _installer = new ServiceInstaller();

            // The services run under the system account.
            _serviceProcessInstaller.Account = ServiceAccount.LocalSystem;

            // The services are started automatically.
            _installer.StartType = ServiceStartMode.Automatic;

            // ServiceName must equal those on ServiceBase derived classes.
            _installer.ServiceName = "Solvomex Dynamics AX 4 REST Connector Service";
            _installer.Description = "This service provides REST API for interaction with AX 4.";

            // Add installers to collection. Order is not important.
            Installers.Add(_installer);
            Installers.Add(_serviceProcessInstaller);

            // Committed fires only after every installer in the collection has succeeded, so the
            // service is registered before it is started.
            Committed += AX4ConnectorServiceInstaller_Committed;
        }

        /// <summary>
        /// Releases the designer container before the base installer cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
        }
        private System.ComponentModel.IContainer components = null;

        private void AX4ConnectorServiceInstaller_Committed(object sender, InstallEventArgs e)
        {
            // The controller looks the service up by name, so this must match the name registered
            // above.
            using (var serviceController = new ServiceController(_installer.ServiceName))
            {
                // Start only asks the service manager to start the service and does not wait for it
                // to reach the Running state.
                serviceController.Start();
            }
        }
    }
}
