/*
 * Holds the names and settings shared by the IPC client channel, the remote provider address and
 * the Windows service lookup. ServiceRemotingProxy reads the channel values when it opens its
 * channel, RemotingISSProxy reaches the provider through HDSProviderURI, and ServiceName is passed
 * to ServiceController.
 */
using System.Net.Security;

namespace Torlalor.JALNOTEC.RemotingHDS
{
    #region RemotingConstants Class
    public static class RemotingConstants
    {
        #region Public Constants
        #region IpcServiceChannelName Constant
        public static readonly string IpcServiceChannelName = "Torlalor_JALNOTEC_RemotingHDS";
        #endregion
        #region IpcServicePortName Constant
        public static readonly string IpcServicePortName = "Torlalor_JALNOTEC_RemotingHDS";
        #endregion

        #region IpcClientChannelName Constant
        /// <summary>
        /// The client names differ from the service names, so the client channel's pipe does not
        /// take the service's port name.
        /// </summary>
        public static readonly string IpcClientChannelName = "Torlalor_RemotingHDS_Clients";
        #endregion
        #region IpcClientPortName Constant
        public static readonly string IpcClientPortName = "Torlalor_RemotingHDS_Clients";
        #endregion

        #region HDSProviderName Constant
        public static readonly string HDSProviderName = "HDSRemotingProvider";
        #endregion
        #region HDSProviderURI Constant
        public static readonly string HDSProviderURI = "ipc://" + IpcServicePortName + "/" + HDSProviderName;
        #endregion

        #region UseSecureChannels Constant
        public static readonly bool UseSecureChannels = true;
        #endregion
        #region ProtectionLevel Constant
        public static readonly ProtectionLevel ProtectionLevel = ProtectionLevel.EncryptAndSign;
        #endregion
        #endregion

        #region ServiceName Constant
        public static readonly string ServiceName = "Torlalor.JALNOTEC.RemotingHDS.Service";
        #endregion
    }
    #endregion
}
