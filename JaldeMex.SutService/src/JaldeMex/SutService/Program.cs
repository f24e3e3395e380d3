/*
 * Process entry point that hands a single SutService to ServiceBase.Run, which blocks until the
 * service stops.
 */
using System.ServiceProcess;

namespace JaldeMex.SutService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new SutService()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
