using System;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace Melratra
{
    /// <summary>
    /// The shell context menu object of several files and folders at once.
    /// </summary>
    internal static class MultiFileContextMenu
    {
        /// <summary>
        /// The IContextMenu of the items, from their parent folder, with hwnd owning the windows
        /// the menu's commands open. Items of different folders get it from the desktop folder,
        /// which takes their full item IDs. Throws when an item cannot be found.
        /// </summary>
        public static Vanara.PInvoke.Shell32.IContextMenu GetContextMenuForFiles(StringCollection files, IntPtr hwnd)
        {
            string[] paths = files.Cast<string>().ToArray();
            IntPtr[] pidls = new IntPtr[paths.Length];
            object parent = null;
            try
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    Marshal.ThrowExceptionForHR(ShellInterop.SHParseDisplayName(paths[i], IntPtr.Zero, out pidls[i], 0, out _));
                }

                string firstParent = Path.GetDirectoryName(paths[0]);
                bool oneFolder = paths.All(p => string.Equals(Path.GetDirectoryName(p), firstParent, StringComparison.OrdinalIgnoreCase));

                IntPtr[] itemIds;
                if (oneFolder)
                {
                    Guid iidShellFolder = ShellInterop.IID_IShellFolder;
                    Marshal.ThrowExceptionForHR(ShellInterop.SHBindToParent(pidls[0], ref iidShellFolder, out parent, out _));
                    itemIds = pidls.Select(p => ShellInterop.ILFindLastID(p)).ToArray();
                }
                else
                {
                    Marshal.ThrowExceptionForHR(ShellInterop.SHGetDesktopFolder(out ShellInterop.IShellFolder desktop));
                    parent = desktop;
                    itemIds = pidls;
                }

                Guid iidContextMenu = ShellInterop.IID_IContextMenu;
                Marshal.ThrowExceptionForHR(((ShellInterop.IShellFolder)parent).GetUIObjectOf(hwnd, (uint)itemIds.Length, itemIds, ref iidContextMenu, IntPtr.Zero, out object menu));
                return (Vanara.PInvoke.Shell32.IContextMenu)menu;
            }
            finally
            {
                // The menu keeps its own copies of the item IDs.
                if (parent != null)
                    Marshal.ReleaseComObject(parent);
                foreach (IntPtr pidl in pidls)
                {
                    if (pidl != IntPtr.Zero)
                        ShellInterop.ILFree(pidl);
                }
            }
        }
    }
}
