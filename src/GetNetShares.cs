using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melratra
{
    /// <summary>
    /// Lists the shares of a computer (NetShareEnum, level 1).
    /// </summary>
    public class GetNetShares
    {
        /// <summary>
        /// With -1 the function allocates as much as all entries need, so one call usually returns
        /// every share.
        /// </summary>
        private const int MAX_PREFERRED_LENGTH = -1;
        private const int NERR_Success = 0;
        private const int ERROR_MORE_DATA = 234;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_1
        {
            public string shi1_netname;
            /// <summary>0 for a disk share; printers, IPC and special shares have other values.</summary>
            public uint shi1_type;
            public string shi1_remark;
        }

        /// <summary>
        /// The shares of the server ("\\name" or "name"); empty when it cannot be read.
        /// </summary>
        public SHARE_INFO_1[] EnumNetShares(string server)
        {
            var shares = new List<SHARE_INFO_1>();
            int resumeHandle = 0;
            int result;
            do
            {
                // resumeHandle carries the position between calls while ERROR_MORE_DATA is
                // returned.
                result = NetShareEnum(server, 1, out IntPtr buffer, MAX_PREFERRED_LENGTH, out int entriesRead, out int totalEntries, ref resumeHandle);
                try
                {
                    if (result == NERR_Success || result == ERROR_MORE_DATA)
                    {
                        // Entries lie back to back, with entry i at buffer + i * size. In a 64-bit
                        // process the size is 24, so entry 2 starts at offset 48.
                        int size = Marshal.SizeOf<SHARE_INFO_1>();
                        for (int i = 0; i < entriesRead; i++)
                            shares.Add(Marshal.PtrToStructure<SHARE_INFO_1>(IntPtr.Add(buffer, i * size)));
                    }
                    else
                    {
                        Serilog.Log.Error("Listing the shares of " + server + " failed with error " + result);
                    }
                }
                finally
                {
                    // The buffer is freed on every path, including failures, whenever one was
                    // allocated.
                    if (buffer != IntPtr.Zero)
                        NetApiBufferFree(buffer);
                }
            }
            while (result == ERROR_MORE_DATA);

            // On failure, the shares read before it are returned, possibly none.
            return shares.ToArray();
        }

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareEnum(string serverName, int level, out IntPtr bufPtr, int prefMaxLen, out int entriesRead, out int totalEntries, ref int resumeHandle);

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);
    }
}
