/*
 * Walks the shell's Network known folder on a background task and, for every folder entry whose
 * name resolves through DNS, adds a ComputerData built from that name and host entry to a private
 * collection. Instance creates the one object lazily, and the static isSearching flag makes a
 * second call return at once while a scan is running; entries whose lookup throws are skipped.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Vanara.PInvoke;
using Vanara.Windows.Shell;

namespace Melratra
{
    class NetworkSingleton
    {
        /// <summary>
        /// Lazy&lt;T&gt; defers construction until Instance is first read and, in its default mode,
        /// builds only one instance even when several threads read it first at the same time.
        /// </summary>
        static readonly Lazy<NetworkSingleton> lazy = new Lazy<NetworkSingleton>(() => new NetworkSingleton());
        static bool isSearching = false;

        public NetworkSingleton()
        {
        }

        public static NetworkSingleton Instance { get { return lazy.Value; } }

        private RangeObservableCollection<object> associtatedCollection = new RangeObservableCollection<object>();
        private RangeObservableCollection<object> AssocitatedCollection
        {
            get { return associtatedCollection; }
            set
            {
                associtatedCollection = value;
            }
        }

        private void GetNetworkComputers()
        {
            if (isSearching)
                return;

            isSearching = true;
            Task.Run(() =>
            {
              try
              {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'ShellFolder' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                using (var myNetwork = new ShellFolder(Shell32.KNOWNFOLDERID.FOLDERID_NetworkFolder))
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'ShellFolder' is unsupported on: 'ios', 'maccatalyst', 'tvos'
                {
                    foreach (var item in myNetwork)
                    {
                        if (item.IsFolder)
                        {
                            try
                            {
                                IPHostEntry host = Dns.GetHostEntry(item.Name);

                                ComputerData cd = new(item.Name);

                                cd.Update(host);
                                AssocitatedCollection.Add(cd);
                            }
                            catch { }
                        }
                    }
                }

              }
              finally
              {
                // Cleared in finally so that a failure while opening or enumerating the folder
                // still lets the next scan start.
                isSearching = false;
              }
            });
        }
    }
}
