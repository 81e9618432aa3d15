/*
 * Builds a collection of DriveData entries, one per logical drive, and keeps it in step with the
 * system. ListDrives enumerates drives through AlphaFS and probes each one for media and volume
 * label on a worker task, waiting at most three seconds per probe. It then merges the result into
 * DriveCollection by adding new entries and removing vanished ones. ListDrivesHANGING lists disks
 * from a WMI query with direct, unbounded calls and only appends. DriveAdd and DriveRemove take a
 * drive letter string and rely on DriveData equality.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melratra
{

    /// <summary>
    /// Interaction logic for DrivesUserControl.xaml
    /// </summary>
    public partial class DrivesUserControl : UserControl
    {
        /// <summary>
        /// This collection is not created in this class, so it must be assigned before use; while
        /// it is null, the merge in ListDrives and DriveRemove throw NullReferenceException.
        /// </summary>
        public ObservableCollection<DriveData> DriveCollection;

        private bool isListing;

        private int listCount;

        public DrivesUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// List drives that are managed using my custom DriveData.
        /// Does not list physical drives not associated with a logical drive.
        /// </summary>
        public void ListDrivesHANGING()
        {
            // Each win32_logicaldisk row reports Name as a letter with a colon, such as "C:",
            // which TrimEnd below turns into "C".
            ManagementObjectSearcher moSearch = new ManagementObjectSearcher("select * from win32_logicaldisk");
            ManagementObjectCollection moReturn = moSearch.Get();

            foreach (ManagementObject currentDrive in moReturn)
            {
                string driveLetter = currentDrive["Name"].ToString().TrimEnd(':');
                string driveName = Util.GetPropValue(currentDrive, "VolumeName");
                // Only an exact empty string is replaced with "Local Disk"; any other value from
                // GetPropValue is kept as it is.
                if (driveName == "")
                    driveName = "Local Disk";

                bool driveHasMedia = false;
                try
                {
                    // Called directly with no timeout, so this method waits for as long as the
                    // call takes; an exception leaves the drive treated as having no media.
                    driveHasMedia = Alphaleonis.Win32.Filesystem.Drive.GetExists(driveLetter);
                }
                catch (Exception e)
                {
                    Serilog.Log.Here().Error(e, "ListDrivesHANGING: GetExists() threw.");
                }

                Alphaleonis.Win32.Filesystem.DriveInfo adi = null;

                if (driveHasMedia)
                {
                    try
                    {
                        adi = new Alphaleonis.Win32.Filesystem.DriveInfo(driveLetter);
                    }
                    catch (Exception e)
                    {
                        // If System.Security.SecurityException: The system could not retrieve the complete list of Drives. This might be due to insufficient privileges to open the DriveInfo instance.
                        Serilog.Log.Here().Error(e, "ListDrivesHANGING: Cannot do drive details for '" + driveLetter + "'.");
                    }

                    bool driveIsBoot = false;
                    try
                    {
                        driveIsBoot = (adi != null && adi.RootDirectory != null &&
                                       driveLetter == Alphaleonis.Win32.Filesystem.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System), false).Substring(0, 1));
                    }
                    catch { }
                    // Entries are appended without checking what is already in the collection,
                    // unlike the merge at the end of ListDrives.
                    if (driveIsBoot)
                        this.DriveCollection.Add(new DriveData(driveLetter, Environment.MachineName, driveName, Brushes.Red));
                    else
                        this.DriveCollection.Add(new DriveData(driveLetter, driveName));
                }
                else
                    this.DriveCollection.Add(new DriveData(driveLetter, "empty drive"));
            }


        }


        /// <summary>
        /// List drives that are managed using my custom DriveData.
        /// Does not list physical drives not associated with a logical drive.
        /// </summary>
        public void ListDrives()
        {
            // The fresh snapshot is built in full first, so DriveCollection is changed only by the
            // merge at the end.
            List<DriveData> drives = new List<DriveData>();
            
            List<Alphaleonis.Win32.Filesystem.DriveInfo> logicalDrives = null;
            using (var cts = new System.Threading.CancellationTokenSource())
            {
                Exception logicalException = null;
                // Enumeration runs on a task and the caller waits at most three seconds for it. A
                // failure inside the task yields an empty list and keeps the exception, while a
                // timeout leaves logicalDrives null.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        logicalDrives = Alphaleonis.Win32.Filesystem.DriveInfo.EnumerateLogicalDrives().ToList();
                    } 
                    catch (Exception ex)
                    {
                        logicalDrives = new List<Alphaleonis.Win32.Filesystem.DriveInfo>();
                        logicalException = ex;
                    }
                }, cts.Token ).Wait(TimeSpan.FromSeconds(3));
                // Only a timeout reaches here, since the task's catch always fills in a list;
                // throwing ends the listing before the collection is touched.
                if (logicalDrives == null)
                {
                    cts.Cancel();
                    throw new OperationCanceledException("Cancelling SCSI drive detection", logicalException);
                }

                // An empty list from a failed enumeration adds nothing here, so the merge below
                // removes every existing entry.
                foreach(var logicalDrive in logicalDrives)
                {
                    // Name is a root such as "C:\", which is trimmed of its backslash and colon to
                    // "C".
                    string driveLetter = logicalDrive.Name.TrimEnd('\\', ':');
                    // This placeholder name is kept when the volume label cannot be read.
                    string driveName = "<<FAILED DETECTION OF VSS DRIVE NAME>>";

                    bool driveHasMedia = false;
                    try
                    {

                        Exception driveEx = null;

                        // The media probe has the same three-second bound. A false result, an
                        // exception or a timeout each raise OperationCanceledException, which the
                        // catch just below logs, leaving driveHasMedia false so the drive is
                        // listed as "empty drive".
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                driveHasMedia = Alphaleonis.Win32.Filesystem.Drive.GetExists(driveLetter);
                            }
                            catch (Exception e)
                            {
                                driveHasMedia = false;
                                driveEx = e;
                            }
                        }, cts.Token).Wait(TimeSpan.FromSeconds(3));
                        if (!driveHasMedia)
                        {
                            throw new OperationCanceledException("Cancelling SCSI drive detection", driveEx);
                        }
                    }
                    catch (Exception e)
                    {
                        Serilog.Log.Here().Error(e, "Cannot do logical GetExists() for logical drive {0}", driveLetter);
                    }

                    Alphaleonis.Win32.Filesystem.DriveInfo adi = null;

                    if (driveHasMedia)
                    {
                        try
                        {
                            Exception driveInfoEx = null;

                            // The drive is opened and its label read inside the bounded task, with
                            // a null or empty label becoming "Local Disk". If this fails or times
                            // out, adi stays null and the error is logged. The entry then keeps
                            // the placeholder name and cannot be marked as boot.
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    adi = new Alphaleonis.Win32.Filesystem.DriveInfo(driveLetter);
                                    string label = adi.VolumeLabel;
                                    driveName = string.IsNullOrEmpty(label) ? "Local Disk" : label;
                                }
                                catch (Exception e)
                                {
                                    adi = null;
                                    driveInfoEx = e;
                                }
                            }, cts.Token).Wait(TimeSpan.FromSeconds(3));
                            if (adi == null)
                            {
                                throw new OperationCanceledException("Cancelling SCSI drive detection", driveInfoEx);
                            }
                        }
                        catch (Exception e)
                        {
                            // If System.Security.SecurityException: The system could not retrieve the complete list of Drives. This might be due to insufficient privileges to open the DriveInfo instance.
                            Serilog.Log.Here().Error(e, "Cannot do drive details for logical drive {0}", driveLetter);
                        }

                        bool driveIsBoot = false;
                        try
                        {
                            // Compares the letter with the first character of the System folder's
                            // root: for example, "C:\Windows\system32" gives root "C:\" and letter
                            // "C". Any exception leaves the flag false.
                            driveIsBoot = (adi != null && adi.RootDirectory != null &&
                                           driveLetter == Alphaleonis.Win32.Filesystem.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System), false).Substring(0, 1));
                        }
                        catch { }
                        // The boot drive is labelled with the machine name and a red brush, while
                        // other drives show their volume label.
                        if (driveIsBoot)
                            drives.Add(new DriveData(driveLetter, Environment.MachineName, driveName, Brushes.Red));
                        else
                            drives.Add(new DriveData(driveLetter, driveName));
                    }
                    else
                        drives.Add(new DriveData(driveLetter, "empty drive"));
                }
                // Provide all the user drives
                foreach (var drive in drives)
                    if (!this.DriveCollection.Contains(drive))
                        this.DriveCollection.Add(drive);
                // Remove all old drives
                foreach(var drive in this.DriveCollection.ToList())
                    if (!drives.Contains(drive))
                        this.DriveCollection.Remove(drive);
            }
        }

        /// <summary>
        /// Relists all drives, which lists a new drive under its own name.
        /// </summary>
        public void DriveAdd(string drive)
        {
            // The argument is used only in this Contains probe with a placeholder name, and both
            // outcomes relist every drive through ListDrives.
            if (DriveCollection.Contains(new DriveData(drive, "check")))
                ListDrives();
            else
                ListDrives();
        }

        /// <summary>
        /// Remove drives that are managed using my custom DriveData - relies upon the Equals method of DriveData to
        /// detail comparision on the proposed new member as inherited from object as a .NET generalism.
        /// </summary>
        public void DriveRemove(string drive)
        {
            // The probe carries a placeholder name, so an entry is removed only when DriveData
            // equality treats it as equal to this probe. When nothing matches, Remove returns
            // false and the collection is unchanged.
            DriveCollection.Remove(new DriveData(drive, "check"));
        }

        private void OnDrivesRefresh(object sender, EventArgs e)
        {
        }
    }
}
