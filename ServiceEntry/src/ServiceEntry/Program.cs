/*
 * Entry point that hands a single ISService to the service control manager; ServiceBase.Run blocks
 * until the service stops.
 */
namespace ServiceEntry {
    using Torlalor.JALNOTEC.HDSService;
    using System.ServiceProcess;
    using Torlalor.JALNOTEC.RemotingHDS;

    internal static class Program {
        private static void Main() {
            
            ServiceBase[] servicesToRun = new ServiceBase[] { new ISService() };
            ServiceBase.Run(servicesToRun);
        }
    }
}
