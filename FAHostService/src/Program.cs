/*
 * Entry point that hands a single HgHostService to the service control manager.
 */
using System.ServiceProcess;

namespace flashaccel
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun = 
                                                                {
                                                                        new HgHostService()
                                                                };
            // Blocks while the service runs and routes start and stop requests to OnStart and
            // OnStop.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
