/*
 * Exposes a COM-visible client for the HD string served by a remote provider over IPC, plus
 * helpers that decide whether to show a message once per boot. Construction calls Initialize,
 * which opens the shared client channel through the base class and creates a transparent proxy to
 * HDSProviderURI. HDString then calls through that proxy, but only after checking that the
 * instance is not disposed and that the Windows service is running. DisplayMessage compares the
 * server start time from ReturnBootTime with a timestamp kept in a log file, whose folder comes
 * from HKLM through GetLogFilePath and ReadValue. DeleteLogFile removes both log files, so the
 * next DisplayMessage call starts over.
 */
using System;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.IO;
using System.Security;
using Microsoft.Win32;
using System.Text;

namespace Torlalor.JALNOTEC.RemotingHDS
{
	#region RemotingISSProxy Class
	[Guid("BFDC992A-32BE-4D7F-B2F7-2E4184C816BA")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	[ProgId("Torlalor.JALNOTEC.RemotingISS.1")]
	public sealed class RemotingISSProxy : ServiceRemotingProxy, IRemotingISS
	{
        #region Private Class Members
        /// <summary>
        /// Transparent remoting proxy created in Initialize; it stays null if Initialize threw
        /// during construction, because the constructor swallows that exception.
        /// </summary>
        private IRemotingISS	m_proxy = null;
        #endregion
        #region NetStatisticsInfo
        [DllImport("Netapi32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int NetStatisticsGet([MarshalAs(UnmanagedType.LPWStr)] string serverName, [MarshalAs(UnmanagedType.LPWStr)] string service, int level, int options, out IntPtr bufPtr);

        [DllImport("Netapi32.dll", ExactSpelling = true)]
        private static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Fields are laid out sequentially in declaration order, and Marshal.PtrToStructure fills
        /// them from the native buffer in that order, so resizing or moving a field shifts every
        /// field after it. ReturnBootTime reads only StartTime, the first field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NetStatisticsInfo
        {
            /// <summary>
            /// ReturnBootTime reads this as seconds since the Unix epoch.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 StartTime;
            public Int64 BytesReceived;
            public Int64 BytesSent;
            public Int64 SessionsStarted;
            public Int64 SessionsFailed;
            public Int64 ConnectionsMade;
            public Int64 ConnectionErrors;
            public Int64 FileRequests;
            public Int64 FileBytesSent;
            public Int64 PendingRequests;
            public Int64 CompletedRequests;
            public Int64 CancelledRequests;
            public Int64 ReconnectCount;
            public int ServerErrors;
            public int ClientErrors;
            public int Timeouts;
            public int Retries;
            public int Reconnects;
            public int Resets;
            public int Faults;
            public int Notices;
            public int Drops;
            public int Stalls;
            public int Aborts;
            public int Rejections;
            public int Overflows;
            public int Queued;
            public int Dequeued;
            public int Expired;
            public int Recovered;
            public int Throttled;
            public int Skipped;
            public int Deferred;
            public int Flushed;
            public int Acknowledged;
            public int Confirmed;
            public int Replayed;
            public int Requeued;
            public int Discarded;
            public int Archived;
        }
        #endregion

        #region Constructor
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
		public RemotingISSProxy() 
        {
			// Any failure while opening the channel or creating the proxy is swallowed, so
			// creating the object still succeeds.
			try 
			{
				Initialize();
			}
			catch 
			{}
		}
		#endregion
        #region Cleanup
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        protected override void Cleanup()
        {
            // The empty try with the base call in finally makes the base cleanup, which closes the
            // process-wide IPC channel, the last step; this also runs from the finalizer.
            try
            {}
            finally
            { 
                base.Cleanup();
            }
        }
		#endregion
		#region ServiceRemotingProxy Members
		#region Initialize
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
		override public void Initialize()
		{
			base.Initialize();
            
			// Activator.GetObject builds the proxy without contacting the server. The first call
			// on m_proxy is what reaches the provider, so a missing provider shows up in HDString
			// rather than here.
			m_proxy = (IRemotingISS)Activator.GetObject(typeof(IRemotingISS), RemotingConstants.HDSProviderURI);
		}
		#endregion
		#endregion
		#region IRemotingISS Members
		#region HDString
		public string HDString
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
			get
            {
                if (Disposed) throw new ObjectDisposedException("Torlalor.JALNOTEC.RemotingISS.RemotingISSProxy");

                // Checking the Windows service first turns an unreachable provider into a plain
                // Exception before any call is made on the proxy.
                if (!isServiceRunning()) 
                    throw new Exception();

                return (m_proxy.HDString);
            }
		}
		#endregion
        #region IsHDServiceRunning()
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public bool IsHDServiceRunning()
        {
            return isServiceRunning();
        }
		#endregion
        #region StartHDService()
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public bool StartHDService()
        {
            return StartService();
        }
        #endregion
        #region DisplayMessage()
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public bool DisplayMessage()
        {
            bool retVal;
            string readData = "";
            // Both log names resolve to the same registry-based folder; HDS_Msg_Public.log is used
            // only when HDS_Msg.log cannot be written or read.
            string LogFilePath = GetLogFilePath("HDS_Msg.log");

            //Get Boot Up time
            DateTime BootTime = Convert.ToDateTime(ReturnBootTime());

            //file doesn't exist, write the current time (first time use)
            if (!File.Exists(LogFilePath))
            {
                // The default ToString format has no milliseconds, and BootTime also went through
                // a string, so both sides are compared to the whole second.
                string strTimetoWrite = DateTime.Now.ToString();  //We need to compare both dates without millsec Part
                try
                {
                    // On the first call the current time is recorded and true is returned, so the
                    // message shows on first use.
                    File.WriteAllText(LogFilePath, strTimetoWrite, Encoding.UTF8);
                    retVal = true;
                }
                catch (Exception ex) when (ex is IOException || ex is SecurityException || ex is UnauthorizedAccessException)
                {
                    //we couldn't write to the IDS general folder, write to the Public folder
                    LogFilePath = GetLogFilePath("HDS_Msg_Public.log");
                    try
                    {
                        File.WriteAllText(LogFilePath, strTimetoWrite, Encoding.UTF8);
                        retVal = true;
                    }
                    catch (Exception ex2) when (ex2 is IOException || ex2 is SecurityException || ex2 is UnauthorizedAccessException)
                    {
                        //we couldn't write there either, return false
                        retVal = false;
                    }
                }
            }
            else
            {
                try
                {
                    // Only a read failure falls back to the public file; a file that is read but
                    // parses badly goes to the false branch below.
                    readData = File.ReadAllText(LogFilePath, Encoding.UTF8); 
                }
                catch (Exception ex) when (ex is IOException || ex is SecurityException || ex is UnauthorizedAccessException)
                {
                    try
                    {
                        //we couldn't read from the IDS general folder, read from the Public folder
                        LogFilePath = GetLogFilePath("HDS_Msg_Public.log");
                        readData = File.ReadAllText(LogFilePath, Encoding.UTF8);
                    }
                    catch (Exception ex2) when (ex2 is IOException || ex2 is SecurityException || ex2 is UnauthorizedAccessException)
                    {
                        // readData is still empty here, so the parse below throws and retVal is
                        // set to false again.
                        retVal = false;
                    }
                }

                try
                {
                    // Example: boot at 08:00:00 with a logged 09:15:30 gives Compare < 0, so the
                    // result is true, while a time logged at 07:50 during an earlier boot gives
                    // false. The file is written only when it is missing, so the result stays true
                    // for the rest of that boot and false after the next reboot until
                    // DeleteLogFile removes the file.
                    DateTime LogTime = DateTime.Parse(readData);   //We need to compare both dates without millsec Part

                    //if file exists, check if file's time is after boot up, show alert message
                    if (DateTime.Compare(BootTime, LogTime) < 0)
                    {
                        retVal = true;
                    }
                    else
                    {
                        retVal = false; //logged before boot, don't show the alert
                    }
                }
                catch
                {
                    retVal = false;
                }
            }

            return retVal;
        }
        #endregion
        #region ReturnBootTime
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public string ReturnBootTime()
        {
            string retVal = null; 
            try
            {
                IntPtr bufPtr = IntPtr.Zero;

                // server statistics
                int returnval = NetStatisticsGet(null, "LanmanServer", 0, 0, out bufPtr);

                NetStatisticsInfo serverInfo = new NetStatisticsInfo();

                // On a nonzero status the buffer is not read and StartTime stays 0, so the result
                // is the Unix epoch in local time rather than null.
                if (returnval == 0)
                {
                    serverInfo = (NetStatisticsInfo)Marshal.PtrToStructure(bufPtr, typeof(NetStatisticsInfo));
                    // The native call allocates the buffer, so it is released with
                    // NetApiBufferFree once it has been copied into the managed struct.
                    NetApiBufferFree(bufPtr);
                }
                // The string uses the current culture's default format, which is what
                // DisplayMessage parses back with Convert.ToDateTime.
                retVal = DateTimeOffset.FromUnixTimeSeconds(serverInfo.StartTime).LocalDateTime.ToString();
             }
            catch
            {}
            // The result is null only when an exception was thrown above; Convert.ToDateTime(null)
            // then gives DateTime.MinValue, so any parsed log time counts as after boot.
            return retVal;
        }
        #endregion
        #region GetLogFilePath
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public string GetLogFilePath(string logFileName)
        {
            // The key is opened under HKLM exactly as written, including the Wow6432Node segment.
            string key = @"SOFTWARE\Wow6432Node\Torlalor\JALNOTEC\HDS";
            string value = @"ApplicationPath";

            // If the key or value is missing, ReadValue returns null and Path.Combine throws
            // ArgumentNullException, which propagates out of DisplayMessage and DeleteLogFile.
            return Path.Combine(ReadValue(key, value), logFileName);
        }
        #endregion
        #region DeleteLogFile
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public void DeleteLogFile()
        {
            //get default logfile path
            string logFilePath = GetLogFilePath("HDS_Msg.log");

            try
            {
                //try to delete down in general folder
                if (File.Exists(logFilePath))
                {
                    // An IOException on this delete also skips the public-file delete below,
                    // because both deletes share one try.
                    File.Delete(logFilePath);
                }

                //try to delete in public folder
                logFilePath = GetLogFilePath("HDS_Msg_Public.log");
                if (File.Exists(logFilePath))
                {
                    File.Delete(logFilePath);
                }
            }
            catch (IOException)
            {}
        }
        #endregion
        #region ReadValue
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] 
        public string ReadValue(string keyName, string valueName)
        {
            RegistryKey baseKey = null;
            RegistryKey rk = null;

            try
            {
                baseKey = Registry.LocalMachine;
                rk = baseKey.OpenSubKey(keyName);

                // The null-conditional gives null when the key is absent; a value that is not a
                // string makes the cast throw InvalidCastException.
                string returnVal = (string)rk?.GetValue(valueName);
                rk?.Close();
                baseKey.Close();
                return returnVal;
            }
            finally
            {
                if (baseKey != null) baseKey.Close();
                if (rk != null) rk.Close();
            }
        }
        #endregion
        #endregion
    }
	#endregion
}
