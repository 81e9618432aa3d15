using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Melratra
{
    /// <summary>
    /// Shell change notifications for a window: the shell posts WM_SHNOTIFY (0x0401) to the
    /// window with the two items of the change in wParam and the event (SHCNE) in lParam.
    /// NotificationReceipt reads the items as paths.
    /// </summary>
    public class ShellNotifications
    {
        public const uint WM_SHNOTIFY = 0x0401;

        /// <summary>The shell change events (SHChangeNotify) that the program tells apart.</summary>
        [Flags]
        public enum SHCNE : uint
        {
            SHCNE_MKDIR = 0x00000008,
            SHCNE_MEDIAINSERTED = 0x00000020,
            SHCNE_MEDIAREMOVED = 0x00000040,
        }

        /// <summary>The special folder to watch.</summary>
        public enum CSIDL
        {
            CSIDL_DESKTOP = 0x0000,
        }

        private const int SHCNRF_InterruptLevel = 0x0001;
        private const int SHCNRF_ShellLevel = 0x0002;

        /// <summary>The events registered for: media put in or taken out of a drive.</summary>
        private const SHCNE RegisteredEvents = SHCNE.SHCNE_MEDIAINSERTED | SHCNE.SHCNE_MEDIAREMOVED;

        private uint _registrationId;
        private IntPtr _folderPidl;

        /// <summary>
        /// Has the shell post the events for the folder (and with recursively, everything under
        /// it) to the window. False when already registered or when the shell refuses.
        /// </summary>
        public bool RegisterChangeNotify(IntPtr hWnd, CSIDL folder, bool recursively)
        {
            if (_registrationId != 0)
                return false;

            if (SHGetSpecialFolderLocation(hWnd, (int)folder, out _folderPidl) != 0)
                return false;

            var entry = new SHChangeNotifyEntry { pIdl = _folderPidl, Recursively = recursively };
            _registrationId = SHChangeNotifyRegister(hWnd, SHCNRF_InterruptLevel | SHCNRF_ShellLevel, (int)RegisteredEvents, WM_SHNOTIFY, 1, ref entry);
            return _registrationId != 0;
        }

        public bool UnregisterChangeNotify()
        {
            if (_registrationId == 0)
                return false;

            bool result = SHChangeNotifyDeregister(_registrationId);
            _registrationId = 0;
            Marshal.FreeCoTaskMem(_folderPidl);
            _folderPidl = IntPtr.Zero;
            return result;
        }

        /// <summary>
        /// Reads the items of a WM_SHNOTIFY message as paths into info. False when the message
        /// holds no items.
        /// </summary>
        public bool NotificationReceipt(IntPtr wParam, IntPtr lParam, ref NotifyInfos info)
        {
            if (wParam == IntPtr.Zero)
                return false;

            var items = Marshal.PtrToStructure<SHNotifyStruct>(wParam);
            info.Notification = (SHCNE)(uint)lParam.ToInt64();
            info.Item1 = GetPath(items.dwItem1);
            info.Item2 = GetPath(items.dwItem2);
            return true;
        }

        private static string GetPath(IntPtr pidl)
        {
            if (pidl == IntPtr.Zero)
                return null;

            var path = new StringBuilder(260);
            return SHGetPathFromIDList(pidl, path) ? path.ToString() : null;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SHChangeNotifyEntry
        {
            public IntPtr pIdl;
            [MarshalAs(UnmanagedType.Bool)] public bool Recursively;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SHNotifyStruct
        {
            public IntPtr dwItem1;
            public IntPtr dwItem2;
        }

        [DllImport("shell32.dll")]
        private static extern uint SHChangeNotifyRegister(IntPtr hwnd, int fSources, int fEvents, uint wMsg, int cEntries, ref SHChangeNotifyEntry pshcne);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SHChangeNotifyDeregister(uint ulID);

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetPathFromIDListW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);
    }
}
