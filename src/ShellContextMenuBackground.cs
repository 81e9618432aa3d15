using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Melratra
{
    /// <summary>
    /// Runs verbs of a folder's background context menu (the menu of the empty space of a folder
    /// window, where "paste into this folder" lives) without showing it. Each verb runs on its own
    /// STA thread, a foreground one, so that a long paste finishes even when the program is
    /// closed meanwhile.
    /// </summary>
    internal static class ShellContextMenuBackground
    {
        /// <summary>
        /// Pastes the clipboard's items into the folder through its background menu.
        /// </summary>
        public static void StartPasteThread(string folderPath)
        {
            InvokeVerb(folderPath, "paste");
        }

        /// <summary>
        /// Runs the verb (such as "paste") of the folder's background menu on a new STA thread.
        /// Failures go to telemetry.
        /// </summary>
        public static void InvokeVerb(string folderPath, string verb)
        {
            // The program's main window owns the shell's progress and conflict dialogs.
            IntPtr owner = Process.GetCurrentProcess().MainWindowHandle;
            var thread = new Thread(() =>
            {
                try
                {
                    InvokeVerbOnThisThread(folderPath, verb, owner);
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            })
            {
                IsBackground = false,
                Name = "ShellContextMenuBackground"
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private static void InvokeVerbOnThisThread(string folderPath, string verb, IntPtr owner)
        {
            IntPtr pidl = IntPtr.Zero;
            IntPtr menu = IntPtr.Zero;
            IntPtr verbA = IntPtr.Zero;
            IntPtr verbW = IntPtr.Zero;
            ShellInterop.IShellFolder desktop = null;
            object folder = null;
            object contextMenu = null;
            try
            {
                Marshal.ThrowExceptionForHR(ShellInterop.SHParseDisplayName(folderPath, IntPtr.Zero, out pidl, 0, out _));
                Marshal.ThrowExceptionForHR(ShellInterop.SHGetDesktopFolder(out desktop));
                Guid iidShellFolder = ShellInterop.IID_IShellFolder;
                Marshal.ThrowExceptionForHR(desktop.BindToObject(pidl, IntPtr.Zero, ref iidShellFolder, out folder));

                // A folder's view object of type IContextMenu is its background menu.
                Guid iidContextMenu = ShellInterop.IID_IContextMenu;
                Marshal.ThrowExceptionForHR(((ShellInterop.IShellFolder)folder).CreateViewObject(owner, ref iidContextMenu, out contextMenu));
                var cm = (ShellInterop.IContextMenu)contextMenu;

                // The menu's handlers are only ready to run a verb once it has been filled.
                menu = ShellInterop.CreatePopupMenu();
                Marshal.ThrowExceptionForHR(cm.QueryContextMenu(menu, 0, 1, 0x7FFF, ShellInterop.CMF_NORMAL));

                verbA = Marshal.StringToHGlobalAnsi(verb);
                verbW = Marshal.StringToHGlobalUni(verb);
                var info = new ShellInterop.CMINVOKECOMMANDINFOEX
                {
                    cbSize = Marshal.SizeOf(typeof(ShellInterop.CMINVOKECOMMANDINFOEX)),
                    fMask = ShellInterop.CMIC_MASK_UNICODE,
                    hwnd = owner,
                    lpVerb = verbA,
                    lpVerbW = verbW,
                    nShow = ShellInterop.SW_SHOWNORMAL
                };
                Marshal.ThrowExceptionForHR(cm.InvokeCommand(ref info));
            }
            finally
            {
                if (verbA != IntPtr.Zero)
                    Marshal.FreeHGlobal(verbA);
                if (verbW != IntPtr.Zero)
                    Marshal.FreeHGlobal(verbW);
                if (menu != IntPtr.Zero)
                    ShellInterop.DestroyMenu(menu);
                if (contextMenu != null)
                    Marshal.ReleaseComObject(contextMenu);
                if (folder != null)
                    Marshal.ReleaseComObject(folder);
                if (desktop != null)
                    Marshal.ReleaseComObject(desktop);
                if (pidl != IntPtr.Zero)
                    ShellInterop.ILFree(pidl);
            }
        }
    }
}
