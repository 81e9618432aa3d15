using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Melratra.ConnectToNas
{
    /// <summary>
    /// Connections to network shares through the Windows networking API (WNet): logging in to a
    /// share, dropping the connection, and mapping a share to a drive letter.
    /// </summary>
    public static class PinvokeWindowsNetworking
    {
        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int CONNECT_UPDATE_PROFILE = 0x00000001;
        private const int CONNECT_INTERACTIVE = 0x00000008;
        private const int CONNECT_PROMPT = 0x00000010;
        private const int NO_ERROR = 0;

        /// <summary>
        /// Connects to the share or computer ("\\server\share" or "\\server"), asking for the
        /// credentials when promptUser is set. Null on success, else the error text.
        /// </summary>
        public static string ConnectToRemote(string remoteUnc, string username, string password, bool promptUser)
        {
            var resource = new NETRESOURCE
            {
                dwType = RESOURCETYPE_DISK,
                lpRemoteName = remoteUnc,
            };
            int flags = promptUser ? CONNECT_INTERACTIVE | CONNECT_PROMPT : 0;
            int result = WNetUseConnection(IntPtr.Zero, ref resource, password, username, flags, null, IntPtr.Zero, out _);
            return result == NO_ERROR ? null : new Win32Exception(result).Message;
        }

        /// <summary>
        /// Drops the connection to the share or computer. Null on success, else the error text.
        /// </summary>
        public static string DisconnectRemote(string remoteUnc)
        {
            int result = WNetCancelConnection2(remoteUnc, CONNECT_UPDATE_PROFILE, false);
            return result == NO_ERROR ? null : new Win32Exception(result).Message;
        }

        /// <summary>
        /// Maps the share to the drive ("Z:") for good (it is restored at logon), asking for
        /// credentials if the share needs them. Throws with the Windows error when it fails.
        /// </summary>
        public static bool MapNetworkDrive(string remoteUnc, string driveName)
        {
            var resource = new NETRESOURCE
            {
                dwType = RESOURCETYPE_DISK,
                lpLocalName = driveName,
                lpRemoteName = remoteUnc,
            };
            int result = WNetAddConnection2(ref resource, null, null, CONNECT_UPDATE_PROFILE | CONNECT_INTERACTIVE);
            if (result != NO_ERROR)
                throw new Win32Exception(result);
            return true;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }

        [DllImport("Mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetUseConnection(IntPtr hwndOwner, ref NETRESOURCE lpNetResource, string lpPassword, string lpUserID,
            int dwFlags, string lpAccessName, IntPtr lpBufferSize, out int lpResult);

        [DllImport("Mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(ref NETRESOURCE lpNetResource, string lpPassword, string lpUsername, int dwFlags);

        [DllImport("Mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string lpName, int dwFlags, [MarshalAs(UnmanagedType.Bool)] bool fForce);
    }
}
