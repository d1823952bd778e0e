// Plays the COM client's part: creates the RemotingISS class that a client gets from its ProgId.
using System;
using System.Threading;
using Torlalor.JALNOTEC.RemotingHDS;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            RemotingISSProxy proxy = new RemotingISSProxy();
            bool running = proxy.IsHDServiceRunning();
            Console.WriteLine("IsHDServiceRunning: " + running);
            if (!running)
                Console.WriteLine("StartHDService: " + proxy.StartHDService());

            // Wait, bounded, until the service runs and its channel answers.
            string hdString = null;
            for (int i = 0; hdString == null; i++)
            {
                try { hdString = proxy.HDString; }
                catch (Exception) when (i < 50) { Thread.Sleep(200); }
            }
            Console.WriteLine("HDString: " + hdString);
            Console.WriteLine("DisplayMessage: " + proxy.DisplayMessage());
            proxy.DeleteLogFile();
            proxy.Dispose();
        }
    }
}
