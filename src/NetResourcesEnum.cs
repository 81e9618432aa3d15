using System.Collections.Generic;
using Vanara.PInvoke;
using Vanara.Windows.Shell;

namespace Melratra
{
    /// <summary>
    /// The computers of the network neighbourhood, as the shell's Network folder lists them.
    /// </summary>
    public class NetResourcesEnum
    {
        /// <summary>
        /// Each computer with its UNC root, e.g. ("\\NAS", "NAS").
        /// </summary>
        public IEnumerable<(string Root, string DisplayName)> GetNetworkNeighbours()
        {
            using (var network = new ShellFolder(Shell32.KNOWNFOLDERID.FOLDERID_NetworkFolder))
            {
                foreach (var item in network)
                {
                    using (item)
                    {
                        if (item.IsFolder)
                            yield return (@"\\" + item.Name, item.Name);
                    }
                }
            }
        }
    }
}
