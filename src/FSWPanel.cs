/*
 * Watches one directory, without subdirectories, through a FileSystemWatcher and turns its events
 * into entries on fileQueue for other code to drain. StartWatching creates the queue and the
 * watcher on first use and wires the handlers through Init, then points the watcher at a path.
 * Stop unhooks and disposes everything and nulls the queue, so the next StartWatching builds it
 * all again. The handlers drop events whose paths fail the invalid-character check and collapse
 * repeated Changed events for one path. A buffer overflow becomes one catch-all entry, and
 * CanAutoUpdate turns false whenever watching cannot run.
 */
using Serilog;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

namespace Melratra
{
    public class FSWPanel : FSWBase
    {
        private FileSystemWatcher _watcherFile;
        private string inputPath;
        internal long _listIteration = 0;

        /// <summary>
        /// The handler delegates are kept in fields so Stop can remove the same instances that Init
        /// added.
        /// </summary>
        private FileSystemEventHandler FileSystemEventHandlerChanged;
        private FileSystemEventHandler FileSystemEventHandlerCreatedOrDeleted;
        private RenamedEventHandler FileSystemEventHandlerRenamed;
        private ErrorEventHandler FileSystemEventHandlerError;

        /// <summary>
        /// Created and Deleted events both land here. A path that fails the check, or whose check
        /// throws, is dropped silently; otherwise the event is queued with no duplicate check.
        /// </summary>
        private void LogFileAddOrDel(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (cHelperFiles.ContainsInvalidPathCharacters(e.FullPath))
                {
                    return;
                }
            }
            catch
            {
                //invalid path?
                return;
            }

            this.fileQueue.Enqueue(e);
        }

        private void LogFileChange(object sender, FileSystemEventArgs e)
        {
            try
            {
                if (cHelperFiles.ContainsInvalidPathCharacters(e.FullPath))
                {
                    return;
                }
            }
            catch
            {
                //invalid path?
                return;
            }
            // Skips the event if any pending entry of any change type has the same FullPath. Three
            // Changed events for a.txt before the queue is drained leave one entry, and a pending
            // Created for a.txt also absorbs its later Changed. Each call scans a snapshot of the
            // whole queue.
            if (fileQueue.Any(existingItem => existingItem.FullPath == e.FullPath))
            {
                return;
            }            
            this.fileQueue.Enqueue(e);
        }
        private void LogFileRenamed(object sender, RenamedEventArgs e)
        {
            try
            {
                // Both the new and the old path must pass the check. The empty catch also swallows
                // a failure from Enqueue.
                if (cHelperFiles.ContainsInvalidPathCharacters(e.FullPath) || cHelperFiles.ContainsInvalidPathCharacters(e.OldFullPath))
                {
                    return;
                }
                this.fileQueue.Enqueue(e);
            }
            catch { }
        }

        internal void ClearFileQueue()
        {
            if (fileQueue != null)
            {
                FileSystemEventArgs itemRemoved;
                // Removes items one at a time until TryDequeue reports the queue empty. After Stop
                // the queue is null, and the call does nothing.
                while (fileQueue.TryDequeue(out itemRemoved)) { }
            }
        }

        internal bool CanAutoUpdate { get; private set; } = true;
        public FSWPanel() { }


        /// <summary>
        /// Must run after _watcherFile exists. StartWatching calls it once, right after creating
        /// the watcher and before any Path is set.
        /// </summary>
        public void Init()
        {
            this._watcherFile.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.Security);
            FileSystemEventHandlerCreatedOrDeleted = new FileSystemEventHandler(this.LogFileAddOrDel);
            this._watcherFile.Created += FileSystemEventHandlerCreatedOrDeleted;
            this._watcherFile.Deleted += FileSystemEventHandlerCreatedOrDeleted;
            FileSystemEventHandlerChanged = new FileSystemEventHandler(this.LogFileChange);
            this._watcherFile.Changed += FileSystemEventHandlerChanged;
            FileSystemEventHandlerRenamed = new RenamedEventHandler(this.LogFileRenamed);
            this._watcherFile.Renamed += FileSystemEventHandlerRenamed;
            FileSystemEventHandlerError = new ErrorEventHandler(LogBufferError);
            this._watcherFile.Error += FileSystemEventHandlerError;
            this._watcherFile.IncludeSubdirectories = false;
            // 65536 bytes, or 64 KB: a larger buffer holds more pending notifications before the
            // watcher reports an overflow.
            this._watcherFile.InternalBufferSize = 65536;

        }

        private static ConcurrentDictionary<string, int> errorDict = new ConcurrentDictionary<string, int>();
        private void LogBufferError(object sender, ErrorEventArgs e)
        {
            var exception = e.GetException();
            const int ERROR_ACCESS_DENIED = -2147467259;
            // Access denied leaves nothing queued and only sets CanAutoUpdate to false, so the
            // path falls back to polling.
            if (exception.HResult == ERROR_ACCESS_DENIED)
            {
                // use polling to refresh as FSW fails with access denied
                Log.Information("Switching to polling refresh for: " + _watcherFile.Path);
                CanAutoUpdate = false;
                return;
            }
            if (exception is InternalBufferOverflowException)
            {
                // An overflow means single events were lost, so one synthetic entry stands in for
                // all of them: change type All, the watched directory, and the name
                // "ErrorWatching".
                fileQueue.Enqueue(new FileSystemEventArgs(WatcherChangeTypes.All, this.inputPath, "ErrorWatching"));
                if (Properties.Settings.Default.LogDetailedMessages)
                {
                    Log.Information("Manual update for: " + _watcherFile.Path);
                }
            }
            else
            {
                Log.Error("Error " + exception.Message + " in File System Watcher for " + _watcherFile.Path);
            }

        }

        public void StartWatching(string mypath)
        {
            if (fileQueue == null)
            {
                fileQueue = new ConcurrentQueue<FileSystemEventArgs>();
                _watcherFile = new FileSystemWatcher();
                Init();
            }

            // Events are switched off and the queue emptied before the path changes, so no entry
            // from the previous directory carries over to the new one.
            _watcherFile.EnableRaisingEvents = false;
            ClearFileQueue();
            inputPath = mypath;
            if (mypath.EndsWith(" "))// special case - hack to force refresh
            {
                // With a trailing space the watcher stays disabled: a path such as "C:\data " is
                // never watched, and CanAutoUpdate stays false.
                CanAutoUpdate = false;
                return;
            }
            CanAutoUpdate = true;
            try
            {
                _watcherFile.Path = inputPath;
                _watcherFile.EnableRaisingEvents = true;
                if (Properties.Settings.Default.LogDetailedMessages)
                {
                    Log.Information("FSW for " + mypath + " started");
                }

            }
            catch (Exception exc)
            {
                // Setting Path throws for a directory that is missing or invalid. The failure is
                // logged, events stay off and CanAutoUpdate becomes false.
                Log.Error(exc, "FSW for " + mypath + " failed");
                CanAutoUpdate = false;
            }
        }


        private DateTime previouslyEnqueuedTime = DateTime.Now;

        public void Stop()
        {
            // A second call finds _watcherFile null and does nothing.
            if (_watcherFile != null)
            {
                if (_watcherFile.EnableRaisingEvents)
                {
                    _watcherFile.EnableRaisingEvents = false;
                }
                _watcherFile.Created -= FileSystemEventHandlerCreatedOrDeleted;
                _watcherFile.Deleted -= FileSystemEventHandlerCreatedOrDeleted;
                _watcherFile.Changed -= FileSystemEventHandlerChanged;
                _watcherFile.Renamed -= FileSystemEventHandlerRenamed;
                _watcherFile.Error -= FileSystemEventHandlerError;
                _watcherFile.Dispose();
                _watcherFile = null;
                // The queue is emptied and then set to null, so the null check in StartWatching
                // creates a fresh watcher and runs Init again.
                ClearFileQueue();
                fileQueue = null;
            }
        }

    }
}
