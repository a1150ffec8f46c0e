/*
 * Entry point that hands one IxvaRa instance to the Windows service control manager, which then
 * calls its OnStart and OnStop.
 */
using System.Configuration.Install;
using System.ServiceProcess;
using Agilent.TMFramework.Connectivity.NamedPipes;

namespace Agilent.TMFramework.Connectivity
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new IxvaRa() };
            // Run blocks until the service stops.
            ServiceBase.Run(ServicesToRun); 
        }
    }
} 
