/*
 * Base for client proxies: it manages one IPC client channel shared by every instance and wraps
 * Windows service control for the service named in RemotingConstants. Initialize opens the channel
 * on first use and rejects disposed instances; Cleanup, reached through Dispose or the finalizer,
 * closes it. Because the channel is static, disposing any one instance closes it for all, and the
 * next Initialize reopens it.
 */
using System;
using System.ServiceProcess;
using System.Collections;
using System.Security.Principal;
using System.ComponentModel;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;

namespace Torlalor.JALNOTEC.RemotingHDS
{
    public class ServiceRemotingProxy : DisposableObject
    {
        /// <summary>
        /// Shared by all instances in the application domain; null means no channel is registered.
        /// </summary>
        private static IpcChannel ipcChannel = null;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ServiceRemotingProxy()
        {}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Cleanup()
        {
            if (ipcChannel != null) CloseChannel();
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Initialize()
        {
            if (Disposed) throw new ObjectDisposedException("Torlalor.JALNOTEC.RemotingHDS.ServiceRemotingProxy");
            if (ipcChannel == null) OpenChannel();
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool StartService()
        {
            bool retVal = false;
            try
            {
                using ServiceController sc = new ServiceController(RemotingConstants.ServiceName);
                // Start only requests the start, so true means the request was accepted, not that
                // the service has reached Running.
                sc.Start();
                sc.Refresh();
                retVal = true;
            }
            catch (Win32Exception)
            {
                retVal = false;
            }
            catch (InvalidOperationException)
            {
                retVal = false;
            }

            return (retVal);
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected bool isServiceRunning()
        {
            bool retVal = false;
            try
            {
                using ServiceController sc = new ServiceController(RemotingConstants.ServiceName);
                // Only Running counts; StartPending, Paused and other states give false. A missing
                // service also gives false, because ServiceController reports it with
                // InvalidOperationException.
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Win32Exception)
            {
                retVal = false;
            }
            catch (InvalidOperationException)
            {
                retVal = false;
            }

            return (retVal);
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CloseChannel()
		{
		    if (ipcChannel != null)
		    {
			    // Listening stops before the channel is unregistered, and the field is set to null
			    // so that OpenChannel creates a fresh channel next time.
			    ipcChannel.StopListening(null);
			    
			    ChannelServices.UnregisterChannel(ipcChannel);
			    ipcChannel = null;
		    }
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void OpenChannel()
		{
		    if (ipcChannel == null)
		    {
			    IDictionary properties = new Hashtable();
			    properties["name"] = RemotingConstants.IpcClientChannelName;
			    properties["portName"] = RemotingConstants.IpcClientPortName;
			    properties["secure"] = RemotingConstants.UseSecureChannels;
			    properties["protectionLevel"] = RemotingConstants.ProtectionLevel;
			    // The port name is not held exclusively, so creating the pipe does not fail when
			    // another holder already uses that name.
			    properties["exclusiveAddressUse"] = false;

                // The group is found by its well-known SID and then translated, so the name is the
                // one the local Windows language uses. authorizedGroup limits who may connect to
                // this channel's pipe.
                SecurityIdentifier authenticatedUsersIdentifier = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                NTAccount ntAccount = authenticatedUsersIdentifier.Translate(typeof(NTAccount)) as NTAccount;
                properties["authorizedGroup"] = ntAccount.Value;

                BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider();

                // Low limits which types the server formatter will deserialize from incoming calls
                // on this channel.
                sinkProvider.TypeFilterLevel = TypeFilterLevel.Low;
            
			    // Create and register the channel.
			    ipcChannel = new IpcChannel(properties, null,sinkProvider);
			    // ensureSecurity is false; the channel's security comes from the secure and
			    // protectionLevel properties set above.
			    ChannelServices.RegisterChannel(ipcChannel, false);
		    }
		}
	}
} 
