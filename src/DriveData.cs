using System;
using System.ComponentModel;
using System.IO;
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
        /// Matched by DrivesManager.FindDriveDataByFileHandle. No handle is opened (it would keep
        /// the drive from being ejected), so it stays IntPtr.Zero.
        /// </summary>
        public IntPtr driveHandleForFindingDrive = IntPtr.Zero;

        /// <summary>
        /// Set for a BitLocker drive that was locked when listed; such a drive is not watched.
        /// </summary>
        public bool isBitLocker;

        /// <summary>
        /// With startWatching set, a drive that panes do not watch themselves starts its watcher at
        /// once (see StartWatchingIfDriveLevel). windowHandle is the window meant to receive the
        /// drive's device notifications; see driveHandleForFindingDrive.
        /// </summary>
        public DriveData(DriveInfo driveInfo, bool startWatching, IntPtr windowHandle, bool isBitLocker)
        {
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
            }
        }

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
