/*
 * Keeps one shared, sorted collection of drive entries in step with the drives Windows reports,
 * and maps paths back to those entries. ListDrives queries every drive in parallel tasks with a
 * 10-second limit. Drives that miss the limit are remembered and skipped on later listings. The
 * collection is then reconciled by removing entries that are gone and adding new ones. DriveAdd
 * and DriveRemove handle single-drive changes, but they do nothing until a first listing has set
 * IsInitialized. FLock guards the collection and is registered with WPF, so the sorted view can
 * follow changes made on background threads. The remaining members read each entry's watcher queue
 * to build recent-change lists and trigger drive info refreshes.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Melratra
{
    /// <summary>
    /// Singleton: the constructor is private, so all callers share Instance and its one collection.
    /// </summary>
    public sealed class DrivesManager
    {
        //////////LOCKS////////////
        public static readonly System.Object FLock = new System.Object();
        /// <summary>
        /// Serializes the isBitlockerLocked checks made from the ListDrives tasks and from
        /// DriveAdd.
        /// </summary>
        public static readonly System.Object bitlockerlock = new System.Object();

        private Throttler listThrottler;


        /// <summary>
        /// Holds DriveData entries beside other DriveDataBase kinds such as ComputerData; adds and
        /// removes in this class take FLock first.
        /// </summary>
        private readonly SearchableObservableCollection<DriveDataBase> _drivesCollection = new SearchableObservableCollection<DriveDataBase>();
        public SearchableObservableCollection<DriveDataBase> DrivesCollection
        {
            get { return this._drivesCollection; }
        }

        /// <summary>
        /// Names (for example "E:\") of drives whose listing task outran the 10-second limit;
        /// ListDrives skips them until a late task finishes or ClearListOfStuckDrives empties the
        /// list.
        /// </summary>
        private List<string> listOfStuckDrives = new List<string>();



        // SINGLETON
        private DrivesManager() { }
        /// <summary>
        /// Static field initializers run before the static constructor body, so instance already
        /// exists when that body uses Instance.
        /// </summary>
        public static readonly DrivesManager instance = new DrivesManager();
        public static DrivesManager Instance { get { return instance; } }


        /// <summary>
        /// Runs once before the type is first used. EnableCollectionSynchronization makes WPF take
        /// FLock while reading the collection, which lets listing tasks add drives off the UI
        /// thread.
        /// </summary>
        static DrivesManager()
        {
            BindingOperations.EnableCollectionSynchronization(Instance.DrivesCollection, DrivesManager.FLock);
            Instance.DrivesCollectionView = new ListCollectionView(Instance.DrivesCollection);
            Instance.DrivesCollectionView.CustomSort = new StringComparerDrivesGrouped(false);
            Instance.DrivesCollectionView.Refresh();

            Instance.listThrottler = new Throttler(1000);
        }

        /// <summary>
        /// Set in the static constructor to a view over DrivesCollection sorted by
        /// StringComparerDrivesGrouped(false).
        /// </summary>
        public ListCollectionView DrivesCollectionView { get; set; }

        public ICollectionView ItemCollectionView { get; private set; }


        private bool IsBusy;
        private bool IsInitialized;
        /// <summary>
        /// False until a listing that began with an empty collection has finished, and false again
        /// while any listing runs.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return IsInitialized && !IsBusy;
            }
        }

        public void ClearListOfStuckDrives()
        {
            this.listOfStuckDrives.Clear();
        }

        private IntPtr windowHandleGlobal = IntPtr.Zero;
        /// <summary>
        /// Only a non-zero handle replaces the stored one, so later calls with IntPtr.Zero keep the
        /// handle from the first call; each DriveData created here receives it.
        /// </summary>
        public async void ListDrives(IntPtr windowHandle)
        {
            //This is needed for initial call
            if (IntPtr.Zero != windowHandle)
                this.windowHandleGlobal = windowHandle;

            ListDrives();
        }
        /// <summary>
        /// A call made while a listing is running returns at once; IsBusy is cleared again at the
        /// end of this method.
        /// </summary>
        public async void ListDrives()
        {
            if (this.IsBusy) return;
            this.IsBusy = true;

            List<Alphaleonis.Win32.Filesystem.DriveInfo> _drivesList = new List<Alphaleonis.Win32.Filesystem.DriveInfo>();
            object _drivesListLock = new object();
            // When the collection starts empty, each task adds its drive straight away so drives
            // appear as they respond; the reconciliation below finds those entries and does not
            // add them twice.
            var isFirstRunAddRightAway = (DrivesManager.Instance.DrivesCollection.Count == 0);

            Alphaleonis.Win32.Filesystem.DriveInfo[] di = Alphaleonis.Win32.Filesystem.DriveInfo.GetDrives();
            // One slot per reported drive; skipped drives get Task.CompletedTask so Task.WhenAll
            // never sees an empty slot.
            var tasks = new Task[di.Count()];
            int tasksCounter = 0;
            // The token has two jobs: it stops tasks that have not started within 10 seconds from
            // running, and it fires the stuck-drive callback in tasks still running.
            var cts = new CancellationTokenSource();
            try
            {
                //for drives not responding, List them NOT reachable, and put NOT reachable dir names in the listOfStuckNames, and don't try list them next time
                cts.CancelAfter(TimeSpan.FromSeconds(10));
                foreach (Alphaleonis.Win32.Filesystem.DriveInfo d in di)
                {
                    // Matched by drive name such as "E:\"; a skipped drive is then absent from
                    // _drivesList, so the reconciliation removes its entry.
                    if (this.listOfStuckDrives.Contains(d.Name))
                    {
                        // If we know the drive is stuck, we skip retrying it after the 10 seconds timeout.. we only put it back in the DrivesCollection if and when the user hits it again
                        Serilog.Log.Information("Listing skips drive " + d.Name + " because it is not responding");
                        tasks[tasksCounter] = Task.CompletedTask;
                        tasksCounter++;
                    }
                    else
                    {
                        // With the token passed to Task.Run, a task that has not begun before the
                        // timeout is cancelled without running its body.
                        tasks[tasksCounter] = Task.Run(() =>
                        {
                            // The callback fires only if the token is cancelled while this
                            // registration exists; leaving the using block unregisters it, so a
                            // drive that answered within 10 seconds is never marked stuck.
                            using (CancellationTokenRegistration ctr = cts.Token.Register(
                                                                           () =>
                                                                           {
                                                                               // Marshals to the UI thread; when
                                                                               // Application.Current or its Dispatcher is null,
                                                                               // nothing is logged or recorded.
                                                                               System.Windows.Application.Current?.Dispatcher?.Invoke(
                                                                                   () =>
                                                                                   {
                                                                                       Serilog.Log.Error("Drive " + d.Name + " stopped responding");
                                                                                       Serilog.Log.Information("Drive " + d.Name + " didn't respond within 10 seconds");
                                                                                       MyEventAggregator.LogError2(Properties.Resources.MSG_E_DriveSlowingDownComputer, d.Name );
                                                                                       // Recording the name makes the next ListDrives skip
                                                                                       // this drive instead of waiting on it again.
                                                                                       this.listOfStuckDrives.Add(d.Name);
                                                                                   }
                                                                               );
                                                                           }

                                                                       ))
                            {
                                // DriveFormat and IsReady query the drive, and these calls are the
                                // work bounded by the timeout. A drive with format "NTFS" is kept.
                                // A drive whose format reads "UNKNOWN" is kept if it is ready;
                                // otherwise it goes to the BitLocker check.
                                if (!d.DriveFormat.Equals("UNKNOWN", StringComparison.OrdinalIgnoreCase)
                                    || d.IsReady)
                                {
                                    if (isFirstRunAddRightAway)
                                        lock (DrivesManager.FLock)
                                            DrivesManager.Instance.DrivesCollection.Add(new DriveData(d, true, this.windowHandleGlobal, false) as DriveDataBase);

                                    // _drivesList is a plain List filled by several tasks at once,
                                    // so each add takes _drivesListLock.
                                    lock (_drivesListLock)
                                        _drivesList.Add(d); //here to be compatible with ALPHALEONIS
                                }
                                else
                                {
                                    lock (bitlockerlock)
                                    {
                                        // Only the letter is passed, for example "E" from "E:\".
                                        // An unready drive that is not BitLocker-locked is left
                                        // out of the list.
                                        if (WindowsAPICodePackHelper.isBitlockerLocked(d.Name.Substring(0, 1)))
                                        {
                                            // list bitlocked drives 
                                            lock (_drivesListLock)
                                                _drivesList.Add(d); //here to be compatible with ALPHALEONIS
                                        }
                                        //eg. A: drive is mounted, but not ready on some laptops
                                    }
                                }

                                try
                                {
                                    // A drive flagged by the timeout callback whose task still
                                    // finished later is taken off the stuck list, so the next
                                    // listing tries it again; any exception from this cleanup is
                                    // ignored.
                                    if (this.listOfStuckDrives.Contains(d.Name))
                                    {
                                        this.listOfStuckDrives.Remove(d.Name);
                                        Serilog.Log.Information("Drive " + d.Name + " finally responded");
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }, cts.Token); //note WE PASS THE TOKEN TO ACCEPT THE CANCELLATION
                        tasksCounter++;
                    }
                }
                // ConfigureAwait(true) resumes on the calling context, so the reconciliation below
                // runs where ListDrives started; the wait ends when all tasks finish or the 10
                // second timeout fires, and reconciliation runs with whatever was collected.
                await Task.WhenAny(Task.WhenAll(tasks), Task.Delay(System.Threading.Timeout.Infinite, cts.Token)).ConfigureAwait(true);
            }
            catch (TaskCanceledException)
            {
                // ignored
            }
            catch
            {
                // ignored
            }



            // FLock is taken before _drivesListLock here, as in the tasks. Tasks still running
            // after the timeout wait on these locks, and whatever they add to _drivesList after
            // this block is not reconciled by this call.
            lock (DrivesManager.FLock)
            lock (_drivesListLock)
            {
                //taskcancelled will mean ListDrives is not done.

                //remove any drive that is not in new list
                for (int i = 0; i < Instance.DrivesCollection.Count; i++)
                {
                    DriveDataBase dd = Instance.DrivesCollection[i];
                    // Only DriveData entries are checked for removal; other DriveDataBase entries
                    // stay in place.
                    if (dd is DriveData)
                    {
                        try
                        {
                            // Compared by DriveInfo name, for example "C:\" against "C:\".
                            var n = _drivesList.Where(d => d.Name.Equals((dd as DriveData).DI.Name)).Any();
                            if (!n)
                            {
                                (dd as DriveData).StopAllWatchers();
                                // The watchers are stopped before the entry leaves the collection.
                                DrivesManager.Instance.DrivesCollection.Remove(dd); //PROBLEM WHEN BITLOCK cleared BECAUSE WE HAVE TO REINIT IT!!!
                                // Removing index i shifts the next entry down into i; for example,
                                // removing index 2 of 5 moves the old index 3 to 2. Stepping back
                                // makes the loop examine that entry.
                                i--;
                            }
                        }
                        catch (Exception) { }
                    }
                }

                //add if not present
                for (int i = 0; i < _drivesList.Count(); i++)
                {
                    // Each collected drive is added only when no DriveData entry already carries
                    // the same DI.Name.
                    bool found = false;
                    foreach (var element in Instance.DrivesCollection)
                    {
                        try
                        {
                            if (element != null && element is DriveData)
                            {
                                if (element is DriveData element1 && element1.DI != null && element1.DI.Name.Equals(_drivesList[i].Name))
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Error(ex, "Error listing of drive");
                        }
                    }
                    if (found == false)
                    {
                        try
                        {
                            // DriveFormat is read again here; a value of "UNKNOWN" passes true as
                            // the last argument. That covers the BitLocker-locked drives accepted
                            // above as well as unknown-format drives that reported ready.
                            if (_drivesList[i].DriveFormat.Equals("UNKNOWN",StringComparison.OrdinalIgnoreCase) ) //if a bitlock drive gets opened
                                Instance.DrivesCollection.Add(new DriveData(_drivesList[i], true, this.windowHandleGlobal, true));
                            else
                                Instance.DrivesCollection.Add(new DriveData(_drivesList[i], true, this.windowHandleGlobal, false));
                        }
                        catch(Exception ex)
                        {
                            Serilog.Log.Error(ex, "Error listing of drive");
                        }
                    }
                }
                // The list is local to this call, so clearing it only empties it for any late task
                // that still holds it.
                _drivesList.Clear();
            }
            // IsInitialized is set only by a listing that started with an empty collection; until
            // then DriveAdd and DriveRemove return without doing anything.
            if (isFirstRunAddRightAway) this.IsInitialized = true; //so we don't get events by ActiveDrive failing on this.IsReady
            // The count covers every drive GetDrives reported, including skipped stuck drives.
            Serilog.Log.Information(string.Format("Drives listed. {0} ", Enumerable.Count(di)));
            

            this.IsBusy = false;

        }

        /// <summary>
        /// Waits 500 ms and then calls DriveAdd; as async void, it returns to the caller at the
        /// first await.
        /// </summary>
        internal async void AddDriveWithDelay(string drive)
        {
            await Task.Delay(500);
            this.DriveAdd(drive);

        }

        /// <summary>
        /// Adds one drive from any string that starts with its letter. It returns early on empty
        /// input, before initialization, for an unknown-format removable drive that is not
        /// BitLocker-locked, and when an entry with that letter already exists.
        /// </summary>
        public void DriveAdd(string drive)
        {
            try
            {

                if (string.IsNullOrWhiteSpace(drive) || this.IsInitialized == false) return;

                // Only the first character is used, so "F:\Data" and "f" both give the root "F:\".
                string driveletter = drive.Substring(0, 1);
                Alphaleonis.Win32.Filesystem.DriveInfo DI = new Alphaleonis.Win32.Filesystem.DriveInfo(driveletter + ":\\");
                bool bitlock = false;
                // A locked BitLocker drive is added with bitlock set; other unknown-format drives
                // that are not removable are added with it unset.
                if (DI.DriveFormat.Equals("Unknown",StringComparison.OrdinalIgnoreCase)) // WSL gets Unknown as it's virtual
                {
                    lock (bitlockerlock)
                    {
                        if (WindowsAPICodePackHelper.isBitlockerLocked(DI.Name.Substring(0, 1)))
                        {
                            bitlock = true;
                            //add also bitlockers
                        }
                        else if (DI.DriveType == DriveType.Removable)
                        {
                            //ignore attached removable usb, as we do already in ListDrives() our main method for listing drives
                            return; //if it is an attached removable drive, such as WSL, just ignore it, so we don't see it
                        }
                    }
                }

                lock (DrivesManager.FLock)
                {
                    // Duplicate check by the first letter of each DriveLetter, ignoring case, so a
                    // second notification for the same drive adds nothing.
                    foreach (var element in Instance.DrivesCollection.OfType<DriveData>())
                    {
                        if (((DriveData)element).DriveLetter.Substring(0, 1).Equals(driveletter, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }
                    }
                    Instance.DrivesCollection.Add(new DriveData(DI, true, windowHandleGlobal, bitlock));

                    Serilog.Log.Information("Drive " + drive + " added");
                }


            }
            catch (Exception ex)
            {
                // Any failure, including one while querying the drive, is sent to telemetry and
                // the drive is not added.
                Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Resolves the path to its entry and stops that entry's watchers; an unknown path does
        /// nothing.
        /// </summary>
        public void StopWatchersOn(string drive)
        {
            DriveDataBase selectedDrive = GetDriveDataBaseFromPath(drive);
            if(selectedDrive != null)
            {
                   selectedDrive.StopAllWatchers();
            }
        }


        /// <summary>
        /// Entries whose handle is IntPtr.Zero are skipped, so passing IntPtr.Zero always returns
        /// null.
        /// </summary>
        public DriveData FindDriveDataByFileHandle(IntPtr handle)
        {
            lock (DrivesManager.FLock)
            {
                foreach (var element in Instance.DrivesCollection)
                {
                    if (element as DriveData != null &&
                        ((DriveData)element).driveHandleForFindingDrive != IntPtr.Zero && (element as DriveData).driveHandleForFindingDrive == handle)
                    {
                        return (DriveData)element;
                    }
                }
            }
            return null;
        }

        public void DriveRemove(string drive)
        {
            if (string.IsNullOrWhiteSpace(drive) || IsInitialized == false) return;
            // The lookup runs under FLock inside GetDriveDataBaseFromPath, and the removal takes
            // FLock again, so the two steps are separate lock holds.
            DriveDataBase d = GetDriveDataBaseFromPath(drive);
            if (d != null)
            {
                lock (DrivesManager.FLock) //Paste will try to access drives too...
                    Instance.DrivesCollection.Remove(d);
                Serilog.Log.Information("Drive " + drive + " removed");

            }
        }

        /// <summary>
        /// Backslash-led paths, other than \\?, WSL and the prefix stripped below, are matched
        /// against ComputerData entries; all other paths are matched by their first character
        /// against drive entries. Returns null when nothing matches.
        /// </summary>
        internal DriveDataBase GetDriveDataBaseFromPath(string path)
        {
            if(String.IsNullOrWhiteSpace(path)) return null;

            // For example, "\\?\C:\x" becomes "C:\x" so the letter test below sees "C".
            if (path.StartsWith(@"\\?\"))
            {
                path = path.Substring(4); // strip prefix
            }

            string driveletter = path.Substring(0, 1);

            lock (DrivesManager.FLock)
            {
                // A path such as "\\server\share" that no ComputerData entry claims returns null;
                // it does not fall through to the drive-letter search.
                if (path.StartsWith(@"\") && !path.StartsWith(@"\\?") && !cHelperFiles.IsWSL(path)) //for cloud drives .rclone
                {
                    IEnumerable<DriveDataBase> listComputers = Instance.DrivesCollection.Where(i => i.GetType() == typeof(ComputerData));
                    ComputerData aComputer = (ComputerData)listComputers.Where(i => ((ComputerData)i).IsTheSameComputerContaining(path)).FirstOrDefault();
                    if (aComputer != null)
                        return aComputer;
                }
                else
                {
                    //First search for drive exact flavor full "X:\"               
                    string driveLetterFull = driveletter.ToUpper() + @":\";
                    // The letter is upper-cased into a root first, for example "c" gives "C:\",
                    // and FindItem is tried with that.
                    DriveDataBase foundd = Instance.DrivesCollection.FindItem(driveLetterFull );
                    if (foundd != null)
                    {
                        return foundd;
                    }

                    IEnumerable<DriveDataBase> listDrives = Instance.DrivesCollection.Where(i => i.GetType() == typeof(DriveData));
                    if (listDrives == null) return null;
                    // Fallback: the first DriveData whose DrivePath starts with the same letter,
                    // ignoring case.
                    DriveData aDrive = (DriveData)listDrives.Where(i => ((DriveData)i).DrivePath.Substring(0, 1).Equals(driveletter, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    if (aDrive != null)
                    { return aDrive; }
                }
            }
            return null;
        }

        /// <summary>
        /// True only for a DriveData entry whose DriveInfo reports DriveType.Network; ComputerData
        /// entries and unknown paths give false.
        /// </summary>
        internal bool IsNetworkDriveFromPath(string path)
        {
            DriveDataBase drive = GetDriveDataBaseFromPath(path);
            if (drive != null)
            {
                if (drive is DriveData drive2 && drive2.DI.DriveType == DriveType.Network)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the watcher's own queue object, so the caller sees changes added later; returns
        /// null when there is no entry or no current watcher.
        /// </summary>
        public ConcurrentQueue<FileSystemEventArgs> GetChangesForDrive(string drive)
        {
            DriveDataBase selectedDrive = GetDriveDataBaseFromPath(drive);
            if (selectedDrive != null)
            {
                if (selectedDrive.CurrentFSW != null)
                    return selectedDrive.CurrentFSW.fileQueue;
            }
            return null;
        }

        /// <summary>
        /// For each entry with a watcher, gathers at most the five newest distinct events and
        /// appends them in drive collection order.
        /// </summary>
        public List<FileSystemEventArgs> GetRecentChangesForAllDrives()
        {
            List<FileSystemEventArgs> newList = new List<FileSystemEventArgs>();
            foreach (DriveDataBase d in this.DrivesCollection)
            {
                if (d != null && d.CurrentFSW != null)
                {
                    // Distinct keeps the first occurrence of each event in queue order; with 12
                    // distinct events, Skip(7) leaves the last 5, and with 3 events Skip(0) keeps
                    // all of them.
                    List<FileSystemEventArgs> oldAList = d.CurrentFSW.fileQueue.Distinct(new FswComparer()).ToList();
                    int count = oldAList.Count();
                    //TAKE THE RECENT 5 ITEMS ONLY FROM THE HISTORY
                    newList.AddRange(oldAList.Skip(Math.Max(0, count - 5)));
                }
            }
            return newList;
        }
        
        /// <summary>
        /// Walks the queue from newest to oldest and keeps Created and Changed events only, one per
        /// full path, until howMany are found. Returns null when the drive has no queue or the
        /// queue is empty.
        /// </summary>
        public List<FileSystemEventArgs> GetRecentChangesForDriveLetter(string letter, int howMany)
        {
        
                ConcurrentQueue<FileSystemEventArgs> queueChanges = GetChangesForDrive(letter);
                if (queueChanges == null || queueChanges.IsEmpty) return null;

                // A snapshot of the queue, so events that arrive during the scan are not seen.
                List<FileSystemEventArgs> fsEventData = queueChanges.ToList();
               
                if (howMany > queueChanges.Count)
                    howMany = queueChanges.Count;

                var found = new HashSet<string>();
                List<FileSystemEventArgs> recentchanges = new List<FileSystemEventArgs>();
                // Example: for [A created, B changed, A changed] with howMany 2, the scan takes
                // the last "A changed", then "B changed", and stops; the older "A created" is a
                // duplicate path anyway.
                for (int i = fsEventData.Count() - 1; i >= 0 && recentchanges.Count < howMany; i--)
                {
                    if (!found.Contains(fsEventData[i].FullPath))
                    {
                        if (fsEventData[i].ChangeType == WatcherChangeTypes.Created ||
                        fsEventData[i].ChangeType == WatcherChangeTypes.Changed)
                        {
                            found.Add(fsEventData[i].FullPath);
                            recentchanges.Add(fsEventData[i]);
                        }
                    }
                }
                return recentchanges;
            
        }




        /// <summary>
        /// Calls UpdateAll(false) on every DriveData entry. It iterates a ToList snapshot, so
        /// entries added or removed meanwhile do not break the loop.
        /// </summary>
        public List<object> UpdateInfoOnAllDrives()
        {
            List<object> _drcListAsPathData = new List<object>();

            foreach (var dr in Instance.DrivesCollection.ToList())
            {
                if (dr is DriveData)
                {
                    (dr as DriveData).UpdateAll(false);
                }
            }
            return _drcListAsPathData;
        }
        
        /// <summary>
        /// Set when the type is initialized, so a call within 30 seconds of that returns early too.
        /// </summary>
        static DateTime _lastDriveStatesUpdateTime = DateTime.Now;
        public void UpdateInfoOnAllActiveDrives()
        {
            // Rate limit: with the last run at t, a call at t+20 returns, and a call at t+31 runs
            // and moves the mark to its own time.
            if((DateTime.Now - _lastDriveStatesUpdateTime).TotalSeconds < 30) return;

            _lastDriveStatesUpdateTime = DateTime.Now;
            try { 
                // Iterates a snapshot; any exception ends this pass and goes to telemetry, and the
                // timestamp is already advanced.
                foreach (DriveDataBase dr in Instance.DrivesCollection.ToList())
                {
                    if (dr as DriveData != null)
                    {
                        (dr as DriveData).UpdateNumbersIfDriveIsActive();
                    }
                }
            }
            catch (Exception e)
            {
                Telemetry.TrackException(e);
            }            
        }
        // METHODS
        public static List<PathData> ConvertWatcherListToPathDataList(List<object> inputlist)
        {
            List<PathData> _drcListAsPathData = new List<PathData>();


            // Elements that are not FileSystemEventArgs are skipped, as are Deleted and Renamed
            // events.
            foreach (var element in inputlist)
            {
                FileSystemEventArgs fev =  element as FileSystemEventArgs;
                if (fev != null)
                {
                    // The first character of the path labels the group, for example 'D' from
                    // "D:\notes.txt".
                    char driveLetter = fev.FullPath[0];
                    if(fev.ChangeType == WatcherChangeTypes.Created)
                    _drcListAsPathData.Add(new PathData(fev.FullPath,"Recently Created in " + driveLetter, string.Empty, FSITypes.Unknown, 1010));

                    // Changed events count only when the path contains a '.', so changes to names
                    // without one, such as most folders, are left out.
                    if(fev.ChangeType == WatcherChangeTypes.Changed && fev.FullPath.Contains('.'))
                    _drcListAsPathData.Add(new PathData(fev.FullPath, "Recently Edited in " + driveLetter, string.Empty, FSITypes.Unknown, 1010));

                }
            }
            return _drcListAsPathData;
        }

        /// <summary>
        /// For a DriveData entry, restarts its watchers only when per-pane watchers are turned off,
        /// then always refreshes it with UpdateAll(false); other entry kinds are ignored.
        /// </summary>
        public void ReinitChangesForDriveWithPath(string path)
        {
            DriveDataBase drive = GetDriveDataBaseFromPath(path);
            if (drive != null)
            {
                if (drive is DriveData aDrive)
                {
                    if (!Properties.Settings.Default.UsePerPaneWatchers)
                    {
                        aDrive.StopAllWatchers();
                        aDrive.StartWatching();
                    }                 
                    aDrive.UpdateAll(false);
                }
            }


        }

        /// <summary>
        /// Reruns ListDrives, which returns at once if a listing is running and still skips stuck
        /// drives unless the list was cleared first.
        /// </summary>
        internal void TryRefreshingDrives()
        {
            ListDrives();
        }
    }
   
}
