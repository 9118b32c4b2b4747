using System.ServiceProcess;

// log4net reads its configuration from the exe's .config file.
[assembly: log4net.Config.XmlConfigurator]

namespace Solvomex.Connectors.Dynamics.AX4.Host
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // ServiceBase.Run blocks until every listed service stops; running the exe directly,
            // outside the service manager, does not start the host.
            var servicesToRun = new ServiceBase[] 
            { 
                new AX4ConnectorService() 
            };

            ServiceBase.Run(servicesToRun);
        }
    }
}
