/*
 * Windows networking helpers: pinging a host, connecting to a UNC path through the ConnectToNas
 * wrapper, listing a computer's disk shares, and turning a mapped drive-letter path into its UNC
 * form. Connection attempts always disconnect the same remote first and then reconnect. Errors are
 * reported through MyEventAggregator and Serilog, and only LoginToNetwork returns a success flag.
 * GetUNCPath uses WNetGetConnection from mpr.dll directly.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Melratra
{
    class cNetwork
    {
        /// <summary>
        /// Given a drive name such as "Z:", WNetGetConnection fills remoteName with the remote name
        /// the drive is mapped to. length is the buffer size in characters, passed in and possibly
        /// updated. A return of 0 means success.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection(
        [MarshalAs(UnmanagedType.LPTStr)] string localName,
        [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
        ref int length);
        /// <summary>
        /// Ping a comptuer...seems to work??
        /// </summary>
        /// <param name="computer">Computer to ping</param>
        /// <returns>true or false, if ping reply is sent from comp</returns>
        public bool computerExists(string computer)
        {
            // Returns true only for an IPStatus.Success reply. A PingException, such as one for a
            // host that cannot be resolved, gives false, while other exceptions from Send are not
            // caught.
            bool foundComp = false;
            Ping pingSender = new Ping();


            try
            {
                PingReply reply = pingSender.Send(computer);
                foundComp = (reply.Status == IPStatus.Success);
            }
            catch (PingException)
            {
            }

            //will be true or false
            return foundComp;
        }

        internal static bool LoginToNetwork(string computerOrPath)
        {
            // Rejects null, blank, strings shorter than 3 characters, and anything not starting
            // with "\\". For example, "\\nas" passes and "nas" fails.
            if (string.IsNullOrWhiteSpace(computerOrPath) || computerOrPath.Length< 3 || !computerOrPath.StartsWith( @"\\" ))
            {
                MyEventAggregator.LogError2(Melratra.Properties.Resources.MSG_E_InvalidRemoteMachineName, computerOrPath);
                return false;
            }

            var uri = computerOrPath;

            try
            {
                // Any existing connection to the same path is dropped before reconnecting. A
                // non-null result from ConnectToRemote is treated as an error and makes the method
                // return false.
                ConnectToNas.PinvokeWindowsNetworking.DisconnectRemote(uri);
                var e = ConnectToNas.PinvokeWindowsNetworking.ConnectToRemote(uri, null, null, true);
                if (e != null) { Serilog.Log.Error("Login To Network error connecting" + e);   MyEventAggregator.LogException(e); return false; }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Login To Network error");
                MyEventAggregator.LogException(ex.Message);
                return false;
            }
            return true;
        }



        public ObservableCollection<object> GetSharedDrives(string compname, bool prompt)
        {
            string remoteUri = compname;
            // Get drives                                     
            if (prompt)
            {
                // The connection is reset only when prompt is true. A connect error is logged but
                // does not stop share enumeration below.
                ConnectToNas.PinvokeWindowsNetworking.DisconnectRemote(remoteUri);
                var e = ConnectToNas.PinvokeWindowsNetworking.ConnectToRemote(remoteUri, null, null, true);
                if (e != null) { MyEventAggregator.LogError2(e, ""); Serilog.Log.Error(e); }       //something went wrong connecting to shared drive
            }

            // Create observable collection.
            var shares = new ObservableCollection<object>();

            // read shares.
            GetNetShares netShares = new GetNetShares();
            GetNetShares.SHARE_INFO_1[] si = netShares.EnumNetShares(compname);

            // fill observable collection.
            foreach (GetNetShares.SHARE_INFO_1 val in si)
            {
                // Type 0 is the plain disk share type in the Windows share info structure.
                // Printer, IPC and special administrative shares have other type values and are
                // skipped.
                if (val.shi1_type == 0)
                {
                    String netname = val.shi1_netname.ToString();     
                    // The share path is built by simple concatenation; for example, "\\nas" and
                    // "public" give "\\nas\public".
                    shares.Add(new ShareData(netname, compname + @"\" + netname));
                }
            }

            return shares;
        }



        /// <summary>
        /// Takes a path and returns the UNC path.
        /// </summary>
        /// <param name="originalPath">Original Path</param>
        /// <returns>Original path unless path specified has netowrk shares.</returns>
        public static string GetUNCPath(string originalPath)
        {
            // A 512-character buffer receives the remote name, and its capacity is passed as the
            // in/out length.
            StringBuilder sb = new StringBuilder(512);
            int size = sb.Capacity;

            // look for the {LETTER}: combination ...
            if (originalPath.Length > 2 && originalPath[1] == ':')
            {
                // don't use char.IsLetter here - as that can be misleading
                // the only valid drive letters are a-z && A-Z.
                char c = originalPath[0];
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z')
                {
                    int error = WNetGetConnection(originalPath.Substring(0, 2),
                        sb, ref size);

                    // Any nonzero result, such as for a local drive that is not mapped, falls
                    // through and returns the original path.
                    if (error == 0)
                    {
                        DirectoryInfo dir = new DirectoryInfo(originalPath);

                        // Strips the root from the full path and joins the rest to the remote
                        // name. For example, "Z:\docs\a.txt" minus the root "Z:\" leaves
                        // "docs\a.txt", and with the remote name "\\nas\share" the result is
                        // "\\nas\share\docs\a.txt".
                        string path = Alphaleonis.Win32.Filesystem.Path.GetFullPath(originalPath)
                            .Substring(Alphaleonis.Win32.Filesystem.Path.GetPathRoot(originalPath).Length);

                        return Alphaleonis.Win32.Filesystem.Path.Combine(sb.ToString().TrimEnd(), path);
                    }
                }
            }

            return originalPath;
        }
    }
}
