/*
 * Exercises RemotingISSProxy end to end on Mono, with the registry, the mono-service process and
 * its lock file standing in for Windows service control. Each test that touches logs first points
 * the HDS ApplicationPath registry value at a fresh temp folder, then checks which files the proxy
 * writes or removes there. The service test registers the service exe, starts it through the
 * proxy, polls HDString until the remoting channel answers, and always kills the process
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using Torlalor.JALNOTEC.HDSService;
using Torlalor.JALNOTEC.RemotingHDS;
using Xunit;

// The tests share Mono's registry, the client channel and the service.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class RemotingHDSTests
    {
        /// <summary>
        /// mono-service keeps the pid of ServiceEntry.exe here, and ServiceController.Status reads
        /// it.
        /// </summary>
        private const string LockFile = "/tmp/ServiceEntry.exe.lock";

        [Fact]
        public void ClientStartsTheServiceAndReadsItsHDString()
        {
            string serviceKey = @"SYSTEM\CurrentControlSet\Services\" + RemotingConstants.ServiceName;
            // The service exe in ServiceEntry's own output folder, beside ServiceEntry.exe.config.
            string serviceExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace("/Tests/bin/", "/ServiceEntry/bin/"), "ServiceEntry.exe");
            // Passing false means no throw if the key is absent, so the proxy starts from an
            // unregistered service.
            Registry.LocalMachine.DeleteSubKeyTree(serviceKey, false);
            using (RemotingISSProxy proxy = new RemotingISSProxy())
            {
                Assert.False(proxy.IsHDServiceRunning());
                Assert.False(proxy.StartHDService());

                // Once ImagePath is set, the stub can find and launch the service exe.
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + serviceKey, "ImagePath", serviceExe);
                // The started service inherits this variable from the test process, and the test
                // expects it back as HDString.
                Environment.SetEnvironmentVariable("HDS_STRING", "HDS-4711");
                Assert.False(proxy.IsHDServiceRunning());
                Assert.Throws<Exception>(() => proxy.HDString);
                try
                {
                    Assert.True(proxy.StartHDService());
                    string hdString = null;
                    // Up to 50 failures are swallowed with 200 ms pauses (about 10 s); the 51st
                    // fails the test.
                    for (int i = 0; hdString == null; i++)
                    {
                        try { hdString = proxy.HDString; }
                        catch (Exception) when (i < 50) { Thread.Sleep(200); }
                    }
                    Assert.Equal("HDS-4711", hdString);
                    Assert.True(proxy.IsHDServiceRunning());
                    // A second start returns false while the service already runs.
                    Assert.False(proxy.StartHDService());
                }
                finally
                {
                    if (File.Exists(LockFile))
                        Process.Start("kill", File.ReadAllText(LockFile).Trim()).WaitForExit();
                    // Waits up to about 10 s for the lock file to vanish, so the next check sees
                    // the service stopped.
                    for (int i = 0; i < 50 && File.Exists(LockFile); i++)
                        Thread.Sleep(200);
                }
                Assert.False(proxy.IsHDServiceRunning());
            }
        }

        [Fact]
        public void DisplayMessageIsTrueOnlyForATimeLoggedSinceBoot()
        {
            string appDir = NewApplicationPath();
            string log = Path.Combine(appDir, "HDS_Msg.log");
            using (RemotingISSProxy proxy = new RemotingISSProxy())
            {
                Assert.InRange(DateTime.Parse(proxy.ReturnBootTime()), new DateTime(2000, 1, 1), DateTime.Now);
                // The first call writes the boot time to the log; the second reads it back.
                Assert.True(proxy.DisplayMessage());
                Assert.True(File.Exists(log));
                Assert.True(proxy.DisplayMessage());

                // A time before this boot, like unparsable text, makes DisplayMessage false.
                File.WriteAllText(log, new DateTime(2000, 1, 1).ToString());
                Assert.False(proxy.DisplayMessage());
                File.WriteAllText(log, "not a time");
                Assert.False(proxy.DisplayMessage());

                // HDS_Msg.log cannot be written: the time goes to HDS_Msg_Public.log.
                File.Delete(log);
                // A directory at the log's path stops it being written as a file.
                Directory.CreateDirectory(log);
                Assert.True(proxy.DisplayMessage());
                Assert.True(File.Exists(Path.Combine(appDir, "HDS_Msg_Public.log")));
            }
        }

        [Fact]
        public void DeleteLogFileRemovesBothLogs()
        {
            string appDir = NewApplicationPath();
            File.WriteAllText(Path.Combine(appDir, "HDS_Msg.log"), "");
            File.WriteAllText(Path.Combine(appDir, "HDS_Msg_Public.log"), "");
            using (RemotingISSProxy proxy = new RemotingISSProxy())
            {
                proxy.DeleteLogFile();
            }
            Assert.Empty(Directory.GetFileSystemEntries(appDir));
        }

        [Fact]
        public void ProjectInstallerInstallsTheServiceThatClientsAskFor()
        {
            using (ProjectInstaller installer = new ProjectInstaller())
            using (ISService service = new ISService())
            {
                // Single also checks that exactly one ServiceInstaller is present.
                ServiceInstaller serviceInstaller = installer.Installers.OfType<ServiceInstaller>().Single();
                Assert.Equal(RemotingConstants.ServiceName, serviceInstaller.ServiceName);
                Assert.Equal(RemotingConstants.ServiceName, service.ServiceName);
                Assert.Equal(ServiceStartMode.Automatic, serviceInstaller.StartType);
                Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
            }
        }

        private static string NewApplicationPath()
        {
            // A random folder per test keeps logs from earlier runs out of the assertions.
            string appDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(appDir);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Torlalor\JALNOTEC\HDS", "ApplicationPath", appDir);
            return appDir;
        }
    }
}
