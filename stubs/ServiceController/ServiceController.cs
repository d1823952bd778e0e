// Stand-in for the Windows service control manager's System.ServiceProcess.ServiceController, which Mono
// does not implement on Linux. It holds only what ServiceRemotingProxy calls. A service is known when it is
// registered in Mono's registry under HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\<name> (value
// ImagePath, the service exe), and it runs under mono-service, which keeps its pid in /tmp/<exe>.lock.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : System.ComponentModel.Component
    {
        private readonly string m_name;

        public ServiceController(string name)
        {
            m_name = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                string lockFile = "/tmp/" + Path.GetFileName(ImagePath) + ".lock";
                string pid = File.Exists(lockFile) ? File.ReadAllText(lockFile).Trim() : "";
                return pid != "" && Directory.Exists("/proc/" + pid) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("Service " + m_name + " is already running.");

            string imagePath = ImagePath;
            ProcessStartInfo startInfo = new ProcessStartInfo("mono-service", "-d:\"" + Path.GetDirectoryName(imagePath) + "\" \"" + imagePath + "\"");
            startInfo.UseShellExecute = false;
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }

        public void Refresh()
        {
        }

        private string ImagePath
        {
            get
            {
                string imagePath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + m_name, "ImagePath", null) as string;
                if (imagePath == null)
                    throw new InvalidOperationException("Service " + m_name + " was not found on this computer.");
                return imagePath;
            }
        }
    }
}
