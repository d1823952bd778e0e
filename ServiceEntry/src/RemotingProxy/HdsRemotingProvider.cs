/*
 * Exposes a native string through a remotable object whose lease never expires, so clients across
 * the IPC channel can query it. Only the HDString property and IsHDServiceRunning return values;
 * the other interface members throw NotSupportedException.
 */
namespace RemotingProxy {
    using System;
    using System.Text;
    using System.Security.Cryptography;

    using System.Runtime.InteropServices;
    sealed class HdsRemotingProvider : MarshalByRefObject, Torlalor.JALNOTEC.RemotingHDS.IRemotingISS {
        [DllImport(@"ManagedISS.dll", EntryPoint = "?ReadHDString@HDSWrapper@ManagedHDS@@SAXPA_WH@Z", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void ReadHDString(StringBuilder buffer, int capacity);

        public HdsRemotingProvider() : base() { }

        /// <summary>
        /// Returning null gives the object no lease, so the instance published by the service stays
        /// reachable for as long as the service runs.
        /// </summary>
        public override object InitializeLifetimeService() {
            return null;
        }

        string Torlalor.JALNOTEC.RemotingHDS.IRemotingISS.HDString {
            get {
                // The native call is told the buffer's capacity, here 255 characters, as the most
                // it may write.
                StringBuilder buffer = new StringBuilder(255);
                ReadHDString(buffer, buffer.Capacity); return buffer.ToString();
            }
        }

        /// <summary>
        /// Returns true unconditionally, without checking any state.
        /// </summary>
        bool Torlalor.JALNOTEC.RemotingHDS.IRemotingISS.IsHDServiceRunning() { return true; }

        bool Torlalor.JALNOTEC.RemotingHDS.IRemotingISS.StartHDService() { throw new NotSupportedException(); }

        bool Torlalor.JALNOTEC.RemotingHDS.IRemotingISS.DisplayMessage() { throw new NotSupportedException(); }

        void Torlalor.JALNOTEC.RemotingHDS.IRemotingISS.DeleteLogFile() { throw new NotSupportedException(); }
    }
}
