/*
 * Hooks a window's message procedure to follow Windows device-change broadcasts and hands them to
 * DrivesManager. StartListen attaches WndProc to the window's HwndSource, and EndListen detaches
 * it. Volume arrivals and completed removals become drive roots, taken from the broadcast's bit
 * mask. A query-remove that names a registered handle stops that drive's watchers. Errors while
 * reading a broadcast are logged and never thrown into the message loop.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Melratra
{
    /// <summary>
    /// Listens to WM_DEVICECHANGE on a window: volumes that arrive are added to the drives and
    /// removed ones taken out. When a drive whose handle the window registered is about to be
    /// removed (ejected), its watchers are stopped so their open handles do not block it.
    /// </summary>
    internal class DeviceNotificationListener
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEQUERYREMOVE = 0x8001;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 0x00000002;
        private const int DBT_DEVTYP_HANDLE = 0x00000006;

        private HwndSource _source;

        public void StartListen(Window window)
        {
            // Drops any earlier hook first, so calling StartListen twice never leaves WndProc
            // attached twice or still attached to an old window.
            EndListen();
            // EnsureHandle creates the native window if it does not exist yet, so listening can
            // start before the window is shown.
            _source = HwndSource.FromHwnd(new WindowInteropHelper(window).EnsureHandle());
            _source?.AddHook(WndProc);
        }

        public void EndListen()
        {
            _source?.RemoveHook(WndProc);
            _source = null;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Other messages, and device changes that carry no broadcast structure, pass through
            // untouched.
            if (msg != WM_DEVICECHANGE || lParam == IntPtr.Zero)
                return IntPtr.Zero;

            try
            {
                int eventType = wParam.ToInt32();
                // Every broadcast starts with this header, and its device type decides which
                // larger structure the same pointer is then read as.
                var header = Marshal.PtrToStructure<DEV_BROADCAST_HDR>(lParam);

                if (header.dbch_devicetype == DBT_DEVTYP_VOLUME && (eventType == DBT_DEVICEARRIVAL || eventType == DBT_DEVICEREMOVECOMPLETE))
                {
                    var volume = Marshal.PtrToStructure<DEV_BROADCAST_VOLUME>(lParam);
                    for (int i = 0; i < 26; i++)
                    {
                        // Bit i stands for drive letter 'A' + i. For example, a mask of 0x8 sets
                        // only bit 3, which gives "D:\".
                        if ((volume.dbcv_unitmask & (1 << i)) == 0)
                            continue;

                        string drive = (char)('A' + i) + ":\\";
                        // A volume that has just arrived may not be readable yet, hence the delay.
                        if (eventType == DBT_DEVICEARRIVAL)
                            DrivesManager.Instance.AddDriveWithDelay(drive);
                        else
                            DrivesManager.Instance.DriveRemove(drive);
                    }
                }
                else if (header.dbch_devicetype == DBT_DEVTYP_HANDLE && eventType == DBT_DEVICEQUERYREMOVE)
                {
                    var handle = Marshal.PtrToStructure<DEV_BROADCAST_HANDLE>(lParam);
                    // Matches the handle that DriveData registered in RegisterForRemovalNotices; a
                    // drive that is not being watched has no such handle and is ignored.
                    var drive = DrivesManager.Instance.FindDriveDataByFileHandle(handle.dbch_handle);
                    if (drive != null)
                    {
                        Serilog.Log.Information("Drive " + drive.DriveLetter + " is being removed; stopping its watchers");
                        drive.StopAllWatchers();
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Device change handling failed");
            }

            // handled is never set, so the message still reaches the window's default handling.
            return IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public int dbcv_devicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
            public short dbcv_flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_HANDLE
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
            public IntPtr dbch_handle;
            public IntPtr dbch_hdevnotify;
        }
    }
}
