using System.ServiceProcess;

namespace Intel.SmartPin
{
    // The main application class
    static class Program
    {
        // The main entry point for the application
        static void Main()
        {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] 
			{ 
				new SmartPinService() 
			};

            // Run blocks until the service stops, and it only works when launched by the Service
            // Control Manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
