// Stands in for JamSoftware.ShellContextMenu, the context-menu part of the Jam shell components:
// the shell interfaces (IContextMenu/2/3, IQueryInfo; IShellFolder is Stubs.Shell's) and the
// native popup menu that Jam.Shell.ShellBrowser uses to show and run the shell's menu for its
// items. All internal; the program names this namespace in a using line only.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Vanara.PInvoke;
using IShellFolder = Vanara.PInvoke.Shell32.IShellFolder;

namespace JamSoftware.ShellContextMenu
{
    [ComImport, Guid("000214E4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IContextMenu
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
        [PreserveSig]
        int InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);
        [PreserveSig]
        int GetCommandString(UIntPtr idCmd, uint uType, IntPtr pReserved, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, uint cchMax);
    }

    [ComImport, Guid("000214F4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IContextMenu2
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
        [PreserveSig]
        int InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);
        [PreserveSig]
        int GetCommandString(UIntPtr idCmd, uint uType, IntPtr pReserved, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, uint cchMax);
        [PreserveSig]
        int HandleMenuMsg(uint uMsg, IntPtr wParam, IntPtr lParam);
    }

    [ComImport, Guid("BCFCE0A0-EC17-11D0-8D10-00A0C90F2719"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IContextMenu3
    {
        [PreserveSig]
        int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, uint uFlags);
        [PreserveSig]
        int InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);
        [PreserveSig]
        int GetCommandString(UIntPtr idCmd, uint uType, IntPtr pReserved, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, uint cchMax);
        [PreserveSig]
        int HandleMenuMsg(uint uMsg, IntPtr wParam, IntPtr lParam);
        [PreserveSig]
        int HandleMenuMsg2(uint uMsg, IntPtr wParam, IntPtr lParam, out IntPtr plResult);
    }

    [ComImport, Guid("00021500-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IQueryInfo
    {
        void GetInfoTip(uint dwFlags, out IntPtr ppwszTip);
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CMINVOKECOMMANDINFOEX
    {
        public int cbSize;
        public uint fMask;
        public IntPtr hwnd;
        public IntPtr lpVerb;
        public IntPtr lpParameters;
        public IntPtr lpDirectory;
        public int nShow;
        public uint dwHotKey;
        public IntPtr hIcon;
        public IntPtr lpTitle;
        public IntPtr lpVerbW;
        public IntPtr lpParametersW;
        public IntPtr lpDirectoryW;
        public IntPtr lpTitleW;
        public int ptInvokeX;
        public int ptInvokeY;
    }

    /// <summary>
    /// The items a shell browser stands on, as ID lists relative to one parent folder: the
    /// shared parent when all items have one, else the desktop with absolute ID lists.
    /// </summary>
    internal sealed class ShellItemSelection : IDisposable
    {
        private readonly List<IntPtr> absolute = new List<IntPtr>();

        public IShellFolder Parent { get; private set; }
        public IntPtr[] Children { get; private set; }

        /// <summary>
        /// Each path is a full parsing name, or a name relative to folder.
        /// </summary>
        internal static ShellItemSelection FromPaths(string folder, IEnumerable<string> paths)
        {
            var selection = new ShellItemSelection();
            try
            {
                foreach (string path in paths)
                {
                    string full = string.IsNullOrEmpty(folder) ? path : System.IO.Path.Combine(folder, path);
                    SHParseDisplayName(full, IntPtr.Zero, out IntPtr pidl, 0, out _);
                    selection.absolute.Add(pidl);
                }
                selection.Bind();
                return selection;
            }
            catch
            {
                selection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A special folder by its CSIDL (the Recycle Bin is 0x000A).
        /// </summary>
        internal static ShellItemSelection FromSpecialFolder(int csidl)
        {
            var selection = new ShellItemSelection();
            try
            {
                SHGetSpecialFolderLocation(IntPtr.Zero, csidl, out IntPtr pidl);
                selection.absolute.Add(pidl);
                selection.Bind();
                return selection;
            }
            catch
            {
                selection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Asks the parent folder for an interface (IContextMenu, IQueryInfo, ...) over all items.
        /// </summary>
        internal object GetUIObject(Guid iid)
        {
            return Parent.GetUIObjectOf(HWND.NULL, (uint)Children.Length, Children, iid, IntPtr.Zero);
        }

        private void Bind()
        {
            if (absolute.Count == 0)
                throw new InvalidOperationException("The shell browser has no item.");

            bool sameParent = true;
            IntPtr firstParent = ILClone(absolute[0]);
            ILRemoveLastID(firstParent);
            for (int i = 1; i < absolute.Count && sameParent; i++)
            {
                IntPtr parent = ILClone(absolute[i]);
                ILRemoveLastID(parent);
                sameParent = ILIsEqual(firstParent, parent);
                ILFree(parent);
            }
            ILFree(firstParent);

            if (sameParent)
            {
                Guid iid = typeof(IShellFolder).GUID;
                SHBindToParent(absolute[0], ref iid, out IShellFolder parentFolder, out _);
                Parent = parentFolder;
                Children = absolute.ConvertAll(ILFindLastID).ToArray();
            }
            else
            {
                SHGetDesktopFolder(out IShellFolder desktop);
                Parent = desktop;
                Children = absolute.ToArray();
            }
        }

        public void Dispose()
        {
            // The parent folder object may be the shell's shared desktop, so it is left to the
            // garbage collector; the ID lists are ours.
            foreach (IntPtr pidl in absolute)
                ILFree(pidl);
            absolute.Clear();
            Parent = null;
            Children = null;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        [DllImport("shell32.dll", PreserveSig = false)]
        private static extern void SHGetSpecialFolderLocation(IntPtr hwnd, int csidl, out IntPtr ppidl);

        [DllImport("shell32.dll", PreserveSig = false)]
        private static extern void SHBindToParent(IntPtr pidl, [In] ref Guid riid, out IShellFolder ppv, out IntPtr ppidlLast);

        [DllImport("shell32.dll", PreserveSig = false)]
        private static extern void SHGetDesktopFolder(out IShellFolder ppshf);

        [DllImport("shell32.dll")]
        private static extern IntPtr ILClone(IntPtr pidl);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ILRemoveLastID(IntPtr pidl);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ILIsEqual(IntPtr pidl1, IntPtr pidl2);

        [DllImport("shell32.dll")]
        private static extern IntPtr ILFindLastID(IntPtr pidl);

        [DllImport("shell32.dll")]
        private static extern void ILFree(IntPtr pidl);
    }

    /// <summary>
    /// A native popup menu holding the caller's WinForms items followed by the shell's items.
    /// </summary>
    internal sealed class ShellPopupMenu : IDisposable
    {
        internal const uint FirstShellCommand = 1;
        internal const uint LastShellCommand = 0x7FFF;
        private const int FirstOwnCommand = 0x8000;

        private const uint MF_STRING = 0x0, MF_POPUP = 0x10, MF_SEPARATOR = 0x800;
        private const uint TPM_RIGHTBUTTON = 0x2, TPM_RETURNCMD = 0x100;
        private const uint GCS_VERBW = 0x4;
        private const int WM_NULL = 0x0;

        private readonly List<ToolStripItem> ownItems = new List<ToolStripItem>();

        public ShellPopupMenu()
        {
            Handle = CreatePopupMenu();
        }

        public IntPtr Handle { get; private set; }

        public int Count => User32.GetMenuItemCount(Handle);

        /// <summary>
        /// Copies the items (text, submenus, separators) into the native menu.
        /// </summary>
        public void AddItems(ToolStripItemCollection items)
        {
            AddItems(Handle, items);
        }

        private void AddItems(IntPtr menu, ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripSeparator)
                {
                    AppendMenu(menu, MF_SEPARATOR, UIntPtr.Zero, null);
                }
                else if (item is ToolStripMenuItem withSubmenu && withSubmenu.HasDropDownItems)
                {
                    IntPtr submenu = CreatePopupMenu();
                    AddItems(submenu, withSubmenu.DropDownItems);
                    AppendMenu(menu, MF_POPUP, (UIntPtr)(ulong)submenu.ToInt64(), item.Text);
                }
                else
                {
                    ownItems.Add(item);
                    AppendMenu(menu, MF_STRING, (UIntPtr)(uint)(FirstOwnCommand + ownItems.Count - 1), item.Text);
                }
            }
        }

        /// <summary>
        /// Shows the menu at the screen point and returns the chosen command (0 when none).
        /// Menu messages go to the shell menu, so its owner-drawn and late-filled submenus work.
        /// </summary>
        public int Track(System.Drawing.Point point, object shellMenu)
        {
            using var window = new MenuMessageWindow(shellMenu);
            // As for any popup menu: the owner must be in front, and a message after it closes.
            User32.SetForegroundWindow(window.Handle);
            int command = TrackPopupMenuEx(Handle, TPM_RETURNCMD | TPM_RIGHTBUTTON, point.X, point.Y, window.Handle, IntPtr.Zero);
            PostMessage(window.Handle, WM_NULL, IntPtr.Zero, IntPtr.Zero);
            return command;
        }

        /// <summary>
        /// The caller's item behind a command, or null for a shell command.
        /// </summary>
        public ToolStripItem OwnItem(int command)
        {
            int index = command - FirstOwnCommand;
            return index >= 0 && index < ownItems.Count ? ownItems[index] : null;
        }

        /// <summary>
        /// The verb ("open", "delete", ...) of the shell command at this offset; empty when it has none.
        /// </summary>
        internal static string VerbOf(IContextMenu menu, int offset)
        {
            var verb = new StringBuilder(256);
            if (menu.GetCommandString((UIntPtr)(uint)offset, GCS_VERBW, IntPtr.Zero, verb, (uint)verb.Capacity) < 0)
                return string.Empty;
            return verb.ToString();
        }

        /// <summary>
        /// The command of the menu's default item, or -1.
        /// </summary>
        public int DefaultCommand()
        {
            return (int)GetMenuDefaultItem(Handle, 0, 0);
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                DestroyMenu(Handle);
            Handle = IntPtr.Zero;
        }

        /// <summary>
        /// Hidden owner window of the popup menu; hands menu messages to IContextMenu3/2.
        /// </summary>
        private sealed class MenuMessageWindow : NativeWindow, IDisposable
        {
            private const int WM_DRAWITEM = 0x2B, WM_MEASUREITEM = 0x2C, WM_INITMENUPOPUP = 0x117, WM_MENUCHAR = 0x120;
            private readonly IContextMenu2 menu2;
            private readonly IContextMenu3 menu3;

            public MenuMessageWindow(object shellMenu)
            {
                menu2 = shellMenu as IContextMenu2;
                menu3 = shellMenu as IContextMenu3;
                CreateHandle(new CreateParams());
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_INITMENUPOPUP || m.Msg == WM_DRAWITEM || m.Msg == WM_MEASUREITEM || m.Msg == WM_MENUCHAR)
                {
                    if (menu3 != null)
                    {
                        if (menu3.HandleMenuMsg2((uint)m.Msg, m.WParam, m.LParam, out IntPtr result) >= 0)
                        {
                            m.Result = result;
                            return;
                        }
                    }
                    else if (menu2 != null && menu2.HandleMenuMsg((uint)m.Msg, m.WParam, m.LParam) >= 0)
                    {
                        m.Result = IntPtr.Zero;
                        return;
                    }
                }
                base.WndProc(ref m);
            }

            public void Dispose()
            {
                DestroyHandle();
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr CreatePopupMenu();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyMenu(IntPtr hMenu);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AppendMenu(IntPtr hMenu, uint uFlags, UIntPtr uIDNewItem, string lpNewItem);

        [DllImport("user32.dll")]
        private static extern uint GetMenuDefaultItem(IntPtr hMenu, uint fByPos, uint gmdiFlags);

        [DllImport("user32.dll")]
        private static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
