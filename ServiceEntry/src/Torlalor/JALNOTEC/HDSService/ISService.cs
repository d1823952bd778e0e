/*
 * Windows service that, on start, opens an IPC remoting channel limited to authenticated users and
 * publishes one HdsRemotingProvider under a fixed name, then on stop stops listening and
 * unregisters the channel. OnStart must register the channel before it marshals the provider, and
 * a security or remoting failure in either step stops the service. The channel field is shared by
 * OnStart and OnStop; OnStop clears it, so a second stop does nothing.
 */
namespace Torlalor.JALNOTEC.HDSService {
    using System.ComponentModel;
    using System.Collections;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Activation;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Ipc;
    using System.Runtime.Serialization.Formatters;
    using System.ServiceProcess;
    using System.Security.Principal;
    using Torlalor.JALNOTEC.RemotingHDS;

    public class ISService : System.ServiceProcess.ServiceBase {
        private System.Runtime.Remoting.Channels.Ipc.IpcChannel ipcChannel;
        private RemotingProxy.HdsRemotingProvider hdsProvider;
        private System.ComponentModel.IContainer components;

        public ISService() : base() {
            InitializeComponent();
            
            hdsProvider = null;
            ipcChannel = null;       
        }

        protected override void OnStart(string[] args) {
            try {
                Hashtable properties = new Hashtable();
                properties["name"] = RemotingConstants.IpcServiceChannelName;
                properties["portName"] = RemotingConstants.IpcServicePortName;
                properties["secure"] = RemotingConstants.UseSecureChannels;
                properties["impersonate"] = RemotingConstants.ProtectionLevel;

                // The group name is looked up from the well-known SID rather than written as text,
                // so it resolves to the account name the local system uses.
                SecurityIdentifier authenticatedUserSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
                NTAccount authenticatedUserName = authenticatedUserSid.Translate(typeof(NTAccount)) as NTAccount;
                properties["authorizedGroup"] = authenticatedUserName.Value;
          
                System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider sinkProvider = new BinaryServerFormatterSinkProvider ();
                // Low limits which types the binary formatter will deserialize from incoming
                // calls.
                sinkProvider.TypeFilterLevel = TypeFilterLevel.Low;
				
                // Create the new server IPC channel and start listening.
                ipcChannel = new System.Runtime.Remoting.Channels.Ipc.IpcChannel (properties, null, sinkProvider);
                // The second argument is ensureSecurity; passing false leaves security to the
                // channel properties set above.
                ChannelServices.RegisterChannel(ipcChannel, false);
            } catch (System.Security.SecurityException) {
                // Cannot Register channels.
                this.Stop();
                // Returning here skips publishing the provider, because no channel was registered
                // to serve it.
                return;
            }

            // Publish the remote object for the client to consume.
            try {
                hdsProvider = new RemotingProxy.HdsRemotingProvider();
                // Marshal publishes this existing instance as a well-known object, so every client
                // shares the same one; it depends on the channel registered above.
                RemotingServices.Marshal(hdsProvider, RemotingConstants.HDSProviderName);
            } catch (System.Runtime.Remoting.RemotingException) {
                this.Stop();
            } catch (System.Security.SecurityException) {
                this.Stop();
            }
        }

        protected override void OnStop() {
            try {

                if (ipcChannel != null) {
                    // Listening stops before the channel is unregistered, and clearing the field
                    // makes a repeated OnStop skip this block.
                    ipcChannel.StopListening(null);
                    System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(ipcChannel);
                    ipcChannel = null;
                }
            } catch (System.Runtime.Remoting.RemotingException) {
                // We were told to stop: whether or not we gracefully 
                // unregistered the channel does not matter
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name comes from the same constant that ProjectInstaller uses, so the name
        /// the service runs under matches the installed one.
        /// </summary>
        private void InitializeComponent() {
            this.ServiceName = RemotingConstants.ServiceName;
        }
    }
}
