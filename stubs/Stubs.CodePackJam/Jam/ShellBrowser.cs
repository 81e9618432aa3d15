// Stands in for Jam.Shell.ShellBrowser (Jam shell components): a shell browser set on one item
// (FullPath or SpecialObject) or on several items of a folder (Folder + MultiObjects). It reads the
// item's columns from the Windows property system, its info tip through IQueryInfo, and shows or
// runs the shell's context menu (IContextMenu) for its items.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JamSoftware.ShellContextMenu;
using Microsoft.WindowsAPICodePack.Shell.Interop;
using Vanara.PInvoke;

namespace Jam.Shell
{
    public class ShellBrowser : IDisposable
    {
        // QITIPF_USESLOWTIP: the tip may take long to make (a folder's size); callers ask for it
        // off the UI thread.
        private const uint QITIPF_USESLOWTIP = 0x8;
        private const uint CMF_NORMAL = 0x0, CMF_DEFAULTONLY = 0x1, CMF_EXTENDEDVERBS = 0x100;
        private const uint CMIC_MASK_SHIFT_DOWN = 0x10000000, CMIC_MASK_CONTROL_DOWN = 0x40000000;
        private const uint CMIC_MASK_UNICODE = 0x4000, CMIC_MASK_PTINVOKE = 0x20000000;
        private const int SW_SHOWNORMAL = 1;

        private string fullPath;
        private ShellFolder specialObject;
        private bool onSpecialObject;
        private Shell32.IShellItem2 item;
        private PropSys.IPropertyStore store;

        public ShellBrowser()
        {
        }

        public ShellBrowser(string path)
        {
            fullPath = path;
        }

        /// <summary>
        /// Raised before a shell command of the menu runs; clearing ExecuteShellCommand stops it.
        /// </summary>
        public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand;

        /// <summary>
        /// The folder that MultiObjects names are relative to.
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Several items: names in Folder, or full paths. When not empty, they are the items.
        /// </summary>
        public List<string> MultiObjects { get; } = new List<string>();

        /// <summary>
        /// The one item the browser stands on.
        /// </summary>
        public string FullPath
        {
            get => fullPath;
            set
            {
                ReleaseItem();
                fullPath = value;
                onSpecialObject = false;
            }
        }

        /// <summary>
        /// A special folder as the one item, in place of FullPath.
        /// </summary>
        public ShellFolder SpecialObject
        {
            get => specialObject;
            set
            {
                ReleaseItem();
                fullPath = null;
                specialObject = value;
                onSpecialObject = true;
            }
        }

        /// <summary>
        /// The text of a column for FullPath, as the shell shows it (empty when the item has no
        /// value); with columnName, the column's own name instead.
        /// </summary>
        public string GetColumnText(SHCOLUMNID column, bool columnName = false)
        {
            Ole32.PROPERTYKEY key = column.Key;
            if (columnName)
                return PropertySystemNative.DisplayNameOf(key);
            if (store == null)
            {
                item ??= PropertySystemNative.CreateItem(fullPath);
                store = PropertySystemNative.OpenStore(item);
            }
            return PropertySystemNative.GetDisplayText(store, key);
        }

        /// <summary>
        /// The shell's info tip of the items (for a folder: its size, folders and files).
        /// </summary>
        public string GetInfoTip()
        {
            var queryInfo = (IQueryInfo)GetUIObject(typeof(IQueryInfo).GUID);
            queryInfo.GetInfoTip(QITIPF_USESLOWTIP, out IntPtr tip);
            if (tip == IntPtr.Zero)
                return string.Empty;
            string text = System.Runtime.InteropServices.Marshal.PtrToStringUni(tip);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(tip);
            return text;
        }

        /// <summary>
        /// An interface (by its IID) of the shell's UI object over the browser's items, such as
        /// IContextMenu.
        /// </summary>
        public object GetUIObject(Guid iid)
        {
            using ShellItemSelection selection = Select();
            return selection.GetUIObject(iid);
        }

        /// <summary>
        /// Runs a context-menu verb ("copy", "paste", "runas", ...; "default" runs the default
        /// item) on the items. False when the shell did not run it.
        /// </summary>
        public bool InvokeContextMenuCommand(string verb)
        {
            var menu = (IContextMenu)GetUIObject(typeof(IContextMenu).GUID);
            bool runDefault = verb == "default";
            using var popup = new ShellPopupMenu();
            if (menu.QueryContextMenu(popup.Handle, 0, ShellPopupMenu.FirstShellCommand, ShellPopupMenu.LastShellCommand, runDefault ? CMF_DEFAULTONLY : CMF_NORMAL) < 0)
                return false;
            if (!runDefault)
                return Invoke(menu, verb, -1, null);

            int command = popup.DefaultCommand();
            if (command < ShellPopupMenu.FirstShellCommand)
                return false;
            int offset = command - (int)ShellPopupMenu.FirstShellCommand;
            return Invoke(menu, ShellPopupMenu.VerbOf(menu, offset), offset, null);
        }

        /// <summary>
        /// Shows the shell's context menu of the items at a screen point, below the items of
        /// menuItems. A chosen item of menuItems gets its Click; a chosen shell command runs after
        /// BeforeShellCommand.
        /// </summary>
        public void ShowContextMenu(System.Drawing.Point point, ContextMenuStrip menuItems)
        {
            var menu = (IContextMenu)GetUIObject(typeof(IContextMenu).GUID);
            using var popup = new ShellPopupMenu();
            if (menuItems != null)
                popup.AddItems(menuItems.Items);

            uint flags = CMF_NORMAL;
            if ((Control.ModifierKeys & Keys.Shift) != 0)
                flags |= CMF_EXTENDEDVERBS;
            menu.QueryContextMenu(popup.Handle, (uint)popup.Count, ShellPopupMenu.FirstShellCommand, ShellPopupMenu.LastShellCommand, flags);

            int command = popup.Track(point, menu);
            ToolStripItem own = popup.OwnItem(command);
            if (own != null)
            {
                own.PerformClick();
            }
            else if (command >= ShellPopupMenu.FirstShellCommand && command <= ShellPopupMenu.LastShellCommand)
            {
                int offset = command - (int)ShellPopupMenu.FirstShellCommand;
                Invoke(menu, ShellPopupMenu.VerbOf(menu, offset), offset, point);
            }
        }

        public void Dispose()
        {
            ReleaseItem();
        }

        private ShellItemSelection Select()
        {
            if (MultiObjects.Count > 0)
                return ShellItemSelection.FromPaths(Folder, MultiObjects);
            if (onSpecialObject)
                return ShellItemSelection.FromSpecialFolder((int)specialObject);
            return ShellItemSelection.FromPaths(null, new[] { fullPath });
        }

        /// <summary>
        /// Runs a shell command, by its offset in the menu or (offset -1) by its verb.
        /// </summary>
        private bool Invoke(IContextMenu menu, string verb, int offset, System.Drawing.Point? point)
        {
            var args = new BeforeShellCommandEventArgs(verb);
            BeforeShellCommand?.Invoke(this, args);
            if (!args.ExecuteShellCommand)
                return false;

            var info = new CMINVOKECOMMANDINFOEX();
            info.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CMINVOKECOMMANDINFOEX));
            info.fMask = CMIC_MASK_UNICODE;
            if ((Control.ModifierKeys & Keys.Control) != 0)
                info.fMask |= CMIC_MASK_CONTROL_DOWN;
            if ((Control.ModifierKeys & Keys.Shift) != 0)
                info.fMask |= CMIC_MASK_SHIFT_DOWN;
            info.nShow = SW_SHOWNORMAL;
            if (point.HasValue)
            {
                info.fMask |= CMIC_MASK_PTINVOKE;
                info.ptInvokeX = point.Value.X;
                info.ptInvokeY = point.Value.Y;
            }

            IntPtr ansiVerb = IntPtr.Zero, wideVerb = IntPtr.Zero;
            try
            {
                if (offset >= 0)
                {
                    info.lpVerb = (IntPtr)offset;
                    info.lpVerbW = (IntPtr)offset;
                }
                else
                {
                    ansiVerb = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(verb);
                    wideVerb = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(verb);
                    info.lpVerb = ansiVerb;
                    info.lpVerbW = wideVerb;
                }
                return menu.InvokeCommand(ref info) >= 0;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(ansiVerb);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(wideVerb);
            }
        }

        /// <summary>
        /// Lets go of the item's property store, so its property handler closes the file.
        /// </summary>
        private void ReleaseItem()
        {
            PropertySystemNative.Release(store);
            PropertySystemNative.Release(item);
            store = null;
            item = null;
        }
    }

    public class BeforeShellCommandEventArgs : EventArgs
    {
        internal BeforeShellCommandEventArgs(string verb)
        {
            Verb = verb;
        }

        /// <summary>
        /// The command's verb ("paste", "delete", "eject", ...); empty when it has none.
        /// </summary>
        public string Verb { get; }

        public bool ExecuteShellCommand { get; set; } = true;
    }

    /// <summary>
    /// Special folders by their CSIDL.
    /// </summary>
    public enum ShellFolder
    {
        RecycleBin = 0x000A,
    }
}
