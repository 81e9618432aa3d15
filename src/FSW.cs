/*
 * Watches a directory tree and queues file and folder change events for other code to consume. The
 * constructor creates the watcher and starts a background thread that wires the handlers, sets the
 * path and then waits until Stop releases it. The handlers drop events whose paths have invalid
 * characters or contain an excluded keyword, and enqueue the rest in fileQueue. The queue is
 * emptied whenever the path changes or the watcher stops. FswComparer matches events by full path,
 * and Blockers holds static UI flags.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Melratra;
using System.Collections.Concurrent;
using System.Windows.Controls;
using Serilog.Sinks.File;

namespace Melratra {
    /// <summary>
    /// Class of FSW.
    /// </summary>
    public class FSWBase {
        public FSWBase() {
        }
        /// <summary>
        /// Left null by this constructor; the FSW constructor creates it. A ConcurrentQueue lets
        /// events be added and removed from different threads.
        /// </summary>
        public ConcurrentQueue<FileSystemEventArgs> fileQueue;
    }
    /// <summary>
    /// Class FSW.
    /// </summary>
    public class FSW : FSWBase {
        /// <summary>
        /// Static, so error counts keyed by watched path add up across all instances.
        /// </summary>
        private static ConcurrentDictionary<string, int> errorDict = new();
        string inputPath;
        FileSystemWatcher _watcherFile;
        /// <summary>
        /// Counts accepted events across all instances.
        /// </summary>
        public static ulong totalChanges = 0;
        FileSystemEventArgs previouslyEnqueued;

        private void LogFileAdd(object sender, FileSystemEventArgs e) {
            try {
                if (cHelperFiles.ContainsInvalidPathCharacters(e.FullPath)) return;
            } catch {
                return;
            }
            // Exclude keywords
            var filepath = e.FullPath;
            // Case-insensitive substring test on the full path: the keyword "tmp" excludes both
            // "C:\Data\Tmp\a.txt" and "b.tmpfile".
            for (int x = 0; x < MainSettings.Instance.ExcludedWatcherKeywords.Count; x++) {
                if (filepath.IndexOf(MainSettings.Instance.ExcludedWatcherKeywords[x], StringComparison.OrdinalIgnoreCase) != -1)
                    return;
            }
            fileQueue.Enqueue(e);
            previouslyEnqueued = e;
            totalChanges += 1;
        }
        /// <summary>
        /// Both the new and the old path must be valid, but only the new path is checked for
        /// excluded keywords; any exception drops the event.
        /// </summary>
        private void LogFileRenamed(object sender, RenamedEventArgs e) {
            try {
                if (cHelperFiles.ContainsInvalidPathCharacters(e.FullPath) || cHelperFiles.ContainsInvalidPathCharacters(e.OldFullPath)) return;
                // Exclude keywords
                var filepath = e.FullPath;
                for (int x = 0; x < MainSettings.Instance.ExcludedWatcherKeywords.Count; x++) {
                    if (filepath.IndexOf(MainSettings.Instance.ExcludedWatcherKeywords[x], StringComparison.OrdinalIgnoreCase) != -1)
                        return;
                }
                // RenamedEventArgs derives from FileSystemEventArgs, so the queued object still
                // carries OldFullPath.
                fileQueue.Enqueue((FileSystemEventArgs)e);
                totalChanges += 1;
            } catch {

            }
        }

        private void ClearFileQueue() {
            while (fileQueue.TryDequeue(out _)) { }
        }
        public FSW(string path) : base() {
            fileQueue = new ConcurrentQueue<FileSystemEventArgs>();
            _watcherFile = new FileSystemWatcher();
            Init(path);
        }
        AutoResetEvent waitHandle = new AutoResetEvent(false);

        public void Init(string path) {
            // Handlers and options are set before FSWSetPath enables events; a setup exception is
            // swallowed and the path is still set. The thread then blocks on waitHandle until Stop
            // sets it.
            Action changeThreadHandler = () => {
                try {
                    _watcherFile.NotifyFilter = NotifyFilters.FileName
                    | NotifyFilters.DirectoryName
                    | NotifyFilters.Attributes
                    | NotifyFilters.Size
                    | NotifyFilters.LastWrite
                    | NotifyFilters.Security;

                    _watcherFile.Created += LogFileAdd;
                    _watcherFile.Deleted += LogFileAdd;
                    _watcherFile.Changed += LogFileAdd;
                    _watcherFile.Renamed += new RenamedEventHandler(LogFileRenamed);
                    _watcherFile.Error += new ErrorEventHandler(LogBufferError);
                    _watcherFile.IncludeSubdirectories = true;
                    // When bursts of changes overflow the 64 KB buffer, the watcher reports
                    // through LogBufferError instead of raising per-file events.
                    _watcherFile.InternalBufferSize = 64 * 1024;
                } catch { }

                FSWSetPath(path);
                Serilog.Log.Information("FSW for " + path + " initialized");
                waitHandle.WaitOne();
            };
            var changeThread = new Thread(() => changeThreadHandler()) { Name = "Filesystem watcher for " + path, IsBackground = true };
            changeThread.Start();
        }

        /// <summary>
        /// Always logs the error; only when ShowWatcherErrors is on and no transfer is running does
        /// it also count errors per path.
        /// </summary>
        private void LogBufferError(object sender, ErrorEventArgs e) {
            if (Melratra.Properties.Settings.Default.ShowWatcherErrors == true) {
                try {
                    if (MainSettings.fileTransferInProgressCount != 0) return; //ignore errors while transfer is in progress
                    if (errorDict.TryGetValue(_watcherFile.Path, out int val)) {
                        errorDict[_watcherFile.Path] = val + 1;
                        // val is the count before this error, so the warning fires at the 9th,
                        // 17th, and so on up to the 97th error for a path.
                        if (val % 8 == 0 && val < 100 && val > 1) {
                            MyEventAggregator.LogException("Something is spamming your filesystem, folders might not be updating correctly");
                            Serilog.Log.Information("You may be able to find which program is spamming your system with file changes by running downloads.example/whatchanged.zip and seeing which file is being changed too often.");
                        }
                    } else errorDict.TryAdd(_watcherFile.Path, 1);
                } catch { }
            }
            Serilog.Log.Error(e.GetException(), "Error in File System Watcher for " + _watcherFile.Path + " (Known issue)");
        }
        public void FSWSetPath(string mypath) {
            // Events are disabled before the queue is cleared, so nothing for the old path arrives
            // after the clear.
            _watcherFile.EnableRaisingEvents = false;
            ClearFileQueue();
            inputPath = mypath;
            // If setting Path throws, for example for a missing directory, the error is logged and
            // the watcher stays disabled.
            try {
                _watcherFile.Path = inputPath;
                _watcherFile.EnableRaisingEvents = true;
                Serilog.Log.Information("FSW for " + mypath + " started");
            } catch (Exception ex) {
                Serilog.Log.Error(ex, "FSW for " + mypath + " failed");
            }
        }
        public void Stop() {
            // The null check lets Stop run again after disposal; clearing the queue and releasing
            // the Init thread still happen each time.
            if (_watcherFile != null) {
                _watcherFile.EnableRaisingEvents = false;
                _watcherFile.Created -= LogFileAdd;
                _watcherFile.Deleted -= LogFileAdd;
                _watcherFile.Changed -= LogFileAdd;
                _watcherFile.Renamed -= new RenamedEventHandler(LogFileRenamed);
                _watcherFile.Dispose();
                _watcherFile = null;
            }
            ClearFileQueue();
            waitHandle.Set();
        }
    }

    /// <summary>
    /// Class FswComparer
    /// </summary>
    class FswComparer : IEqualityComparer<FileSystemEventArgs> {
        /// <summary>
        /// Equal when both events name the same full path, whatever the change type; a null on
        /// either side, even on both, gives false.
        /// </summary>
        public bool Equals(FileSystemEventArgs xx, FileSystemEventArgs yy) {


            if (xx == null || yy == null) return false;
            if (ReferenceEquals(xx, yy)) {
                return true;
            }
            if (xx == null || yy == null) {
                return false;
            }
            return xx.FullPath == yy.FullPath;
        }

        /// <summary>
        /// Hashes only FullPath to match Equals; a null event or a null path hashes as 0.
        /// </summary>
        public int GetHashCode(FileSystemEventArgs ea) {
            if (ea == null) { return 0.GetHashCode(); }
            //FileSystemEventArgs properties that are important: .FullPath
            int ha = ea.FullPath == null ? 0 : ea.FullPath.GetHashCode();
            return ha;
        }
    }


    /// <summary>
    /// Blockers used together with render progress thread to disable buttons in commander etc
    /// </summary>
    class Blockers {
        public static bool AnimationInProgress = false;
        public static bool ListingInProgress = false;
        public static bool ScrollingInProgress = false; //mouse scroll
        public static bool IsTouchScrollingInProgress = false; //touch scrool
    }
}
