using System.ServiceProcess;
using System.Configuration.Install;

/// <summary>
/// Process entry point; it hosts UpdateService in the Windows service control manager.
/// </summary>
static class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    private static void Main()
    {
        ServiceBase[] ServicesToRun;
        ServicesToRun = new ServiceBase[] 
        { 
            new UpdateService() 
        };
        ServiceBase.Run(ServicesToRun);
    }
}
