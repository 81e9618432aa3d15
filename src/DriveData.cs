using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using DriveInfo = Alphaleonis.Win32.Filesystem.DriveInfo;
using Volume = Alphaleonis.Win32.Filesystem.Volume;

namespace Melratra
{
    /// <summary>
    /// A drive in the drives list, such as "D:\". It keeps the drive's used space and whether its
    /// disk sleeps, and it can watch the whole drive for changes: the panes of a drive without
    /// watchers of their own, and the recent changes list, read that watcher's queue.
    /// </summary>
    public class DriveData : DriveDataBase, INotifyPropertyChanged
    {
        private DiskStates diskState = DiskStates.Unknown;
        private double percentTaken = -1;

        /// <summary>
        /// The drive root handle registered for removal notices while the drive is watched;
        /// DeviceNotificationListener finds the drive by it (DrivesManager.FindDriveDataByFileHandle)
        /// when Windows asks to remove the drive, and stopping the watchers closes it. IntPtr.Zero
        /// while not watched.
        /// </summary>
        public IntPtr driveHandleForFindingDrive = IntPtr.Zero;
        private Kernel32.SafeHFILE driveHandle;
        private IntPtr deviceNotification = IntPtr.Zero;
        private readonly IntPtr windowHandle;

        /// <summary>
        /// Set for a BitLocker drive that was locked when listed; such a drive is not watched.
        /// </summary>
        public bool isBitLocker;

        /// <summary>
        /// With startWatching set, a drive that panes do not watch themselves starts its watcher at
        /// once (see StartWatchingIfDriveLevel). windowHandle is the window that receives the
        /// drive's device notifications; see driveHandleForFindingDrive.
        /// </summary>
        public DriveData(DriveInfo driveInfo, bool startWatching, IntPtr windowHandle, bool isBitLocker)
        {
            this.windowHandle = windowHandle;
            DI = driveInfo;
            DrivePath = driveInfo.Name.ToUpperInvariant();
            DriveLetter = DrivePath.TrimEnd('\\');
            IndexableKey = DrivePath;
            this.isBitLocker = isBitLocker;

            if (startWatching)
            {
                StartWatchingIfDriveLevel();
            }
        }

        public DriveInfo DI { get; private set; }

        /// <summary>
        /// The root of the drive, e.g. "D:\".
        /// </summary>
        public string DrivePath { get; private set; }

        /// <summary>
        /// The letter and colon, e.g. "D:".
        /// </summary>
        public string DriveLetter { get; private set; }

        /// <summary>
        /// A network drive, mapped to a share.
        /// </summary>
        public bool IsNetworkPath
        {
            get
            {
                try
                {
                    return DI.DriveType == DriveType.Network || DI.IsUnc;
                }
                catch
                {
                    return false;
                }
            }
        }

        public DiskStates DiskState
        {
            get => diskState;
            private set
            {
                if (diskState != value)
                {
                    diskState = value;
                    OnPropertyChanged(nameof(DiskState));
                }
            }
        }

        /// <summary>
        /// The used part of the drive in percent, 0 to 100. Read on first use; later reads give
        /// the value of the last update, and 0 when the drive could not be read.
        /// </summary>
        public double PercentTaken
        {
            get
            {
                if (percentTaken < 0)
                {
                    UpdateNumbers();
                }
                return percentTaken;
            }
        }

        /// <summary>
        /// Drive-level watchers serve drives whose panes have no watcher of their own: with
        /// per-pane watchers off, every fixed drive but the system drive, whose panes always keep
        /// their own watcher. A locked BitLocker drive cannot be watched.
        /// </summary>
        private void StartWatchingIfDriveLevel()
        {
            try
            {
                if (!Properties.Settings.Default.UsePerPaneWatchers
                    && !isBitLocker
                    && DI.DriveType == DriveType.Fixed
                    && !DrivePath.StartsWith(ResourcesHelper.OsDriveLetter, StringComparison.OrdinalIgnoreCase))
                {
                    StartWatching();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Could not start watching drive " + DrivePath);
            }
        }

        /// <summary>
        /// Watches the whole drive for changes. A drive already watched keeps its watcher.
        /// </summary>
        public void StartWatching()
        {
            if (!IsMonitored())
            {
                InitWatchers(DrivePath);
                RegisterForRemovalNotices();
            }
        }

        /// <summary>
        /// The watcher holds the drive open, which would make Windows refuse to eject it. So the
        /// drive root is opened and registered with the notification window: before the drive is
        /// removed, Windows names this handle, and the watchers are stopped (UnregisterHandles).
        /// </summary>
        private void RegisterForRemovalNotices()
        {
            if (windowHandle == IntPtr.Zero)
            {
                return;
            }

            try
            {
                driveHandle = Kernel32.CreateFile(DrivePath, Kernel32.FileAccess.FILE_LIST_DIRECTORY, FileShare.ReadWrite | FileShare.Delete, null, FileMode.Open, FileFlagsAndAttributes.FILE_FLAG_BACKUP_SEMANTICS, HFILE.NULL);
                if (driveHandle.IsInvalid)
                {
                    UnregisterHandles();
                    return;
                }

                var filter = new DEV_BROADCAST_HANDLE
                {
                    dbch_size = Marshal.SizeOf<DEV_BROADCAST_HANDLE>(),
                    dbch_devicetype = DBT_DEVTYP_HANDLE,
                    dbch_handle = driveHandle.DangerousGetHandle()
                };
                deviceNotification = RegisterDeviceNotification(windowHandle, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE);
                if (deviceNotification == IntPtr.Zero)
                {
                    UnregisterHandles();
                    return;
                }
                driveHandleForFindingDrive = filter.dbch_handle;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Could not register removal notices for drive " + DrivePath);
                UnregisterHandles();
            }
        }

        /// <summary>
        /// Runs when the watchers stop: the removal notice is given up and the drive root closed.
        /// </summary>
        protected override void UnregisterHandles()
        {
            if (deviceNotification != IntPtr.Zero)
            {
                UnregisterDeviceNotification(deviceNotification);
                deviceNotification = IntPtr.Zero;
            }
            driveHandleForFindingDrive = IntPtr.Zero;
            driveHandle?.Dispose();
            driveHandle = null;
        }

        private const int DBT_DEVTYP_HANDLE = 0x00000006;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_HANDLE
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
            public IntPtr dbch_handle;
            public IntPtr dbch_hdevnotify;
            public Guid dbch_eventguid;
            public int dbch_nameoffset;
            public byte dbch_data;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_HANDLE notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// Asks the disk whether it is spinning, without waking it, and sets DiskState to Active or
        /// Sleeping; Unknown when the disk does not tell, e.g. a network drive.
        /// </summary>
        public void UpdateDiskStateIfSleeping()
        {
            DiskState = QueryDiskState();
        }

        private DiskStates QueryDiskState()
        {
            try
            {
                if (IsNetworkPath)
                {
                    return DiskStates.Unknown;
                }

                // Zero access rights: the handle only reaches the device and reads nothing from
                // the disk.
                using (var handle = Kernel32.CreateFile(@"\\.\" + DriveLetter, 0, FileShare.ReadWrite, null, FileMode.Open, 0, HFILE.NULL))
                {
                    if (handle.IsInvalid)
                    {
                        return DiskStates.Unavailable;
                    }
                    if (Kernel32.GetDevicePowerState(handle.DangerousGetHandle(), out bool isOn))
                    {
                        return isOn ? DiskStates.Active : DiskStates.Sleeping;
                    }
                }
            }
            catch
            {
            }
            return DiskStates.Unknown;
        }

        /// <summary>
        /// Re-reads the used space, but only when the disk is not asleep, so the periodic update
        /// never wakes a disk.
        /// </summary>
        public void UpdateNumbersIfDriveIsActive()
        {
            UpdateDiskStateIfSleeping();
            if (DiskState != DiskStates.Sleeping && DiskState != DiskStates.Unavailable)
            {
                UpdateNumbers();
            }
        }

        /// <summary>
        /// Reads the drive again (label, format, space) and the disk state, and tells every
        /// binding. The space of a sleeping disk is read only with wakeDisk set.
        /// </summary>
        public void UpdateAll(bool wakeDisk)
        {
            try
            {
                DI = new DriveInfo(DrivePath);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Could not read drive " + DrivePath);
            }

            UpdateDiskStateIfSleeping();
            if (wakeDisk || DiskState != DiskStates.Sleeping)
            {
                UpdateNumbers();
            }
            OnPropertyChanged(string.Empty);
        }

        private void UpdateNumbers()
        {
            double taken = 0;
            try
            {
                var space = Volume.GetDiskFreeSpace(DrivePath, false);
                if (space.TotalNumberOfBytes > 0)
                {
                    taken = 100.0 * (space.TotalNumberOfBytes - space.TotalNumberOfFreeBytes) / space.TotalNumberOfBytes;
                }
            }
            catch
            {
                // An unreadable drive (no media, locked, gone) shows as empty.
            }

            if (percentTaken != taken)
            {
                percentTaken = taken;
                OnPropertyChanged(nameof(PercentTaken));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
