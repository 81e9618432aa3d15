/*
 * Watches several directory trees at once, one FileSystemWatcher per path, and feeds their events
 * into the inherited fileQueue after filtering. SetPathsAndStart stores the paths and calls
 * Restart. Restart runs Stop to dispose the old watchers and shut down the old dispatcher, then
 * Init to start a fresh background dispatcher thread and build unstarted watchers. Finally it
 * assigns each path and enables events. Every watcher callback is marshalled with Invoke onto that
 * single dispatcher thread, so LogFileAdd and LogFileRenamed run one at a time and the
 * duplicate-tracking fields are only touched there.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using System.IO;
using Serilog;
using System.Collections.Concurrent;

namespace Melratra
{
    public class FSWMultiple : FSWBase
    {
        private string inputPath;
        /// <summary>
        /// One watcher per entry of paths, paired by index. Init rebuilds the array and Stop leaves
        /// it holding null entries.
        /// </summary>
        private FileSystemWatcher[] _watchers = null;
        /// <summary>
        /// The last event LogFileAdd actually enqueued, with its time, used to drop quick repeats.
        /// Renames never update these, and neither do filtered events.
        /// </summary>
        private FileSystemEventArgs previouslyEnqueued = null;
        private DateTime previouslyEnqueuedTime = DateTime.Now;

        private string[] paths;
        /// <summary>
        /// Dispatcher of the background thread that Init starts. It is null before the first Init
        /// and after Stop.
        /// </summary>
        private Dispatcher changeDispatcher;
        public FSWMultiple()
        {
            fileQueue = new ConcurrentQueue<FileSystemEventArgs>();
        }

        /// <summary>
        /// Shared handler for Created, Deleted and Changed events. It applies three filters in
        /// order (repeat, invalid characters, excluded keyword) and enqueues only what passes all
        /// of them.
        /// </summary>
        private void LogFileAdd(object sender, FileSystemEventArgs e)
        {
            // Drops an event that matches the last enqueued one by path (ignoring case) and change
            // type within 3 seconds. Example: Changed on C:\a.txt at 0 s is enqueued, another at
            // 1.2 s is dropped, and one at 3.5 s passes. The window is measured from the last
            // enqueue, not the last event seen.
            if (
                (previouslyEnqueued != null && previouslyEnqueued.FullPath.Equals(e.FullPath, StringComparison.OrdinalIgnoreCase) && previouslyEnqueued.ChangeType == e.ChangeType && DateTime.Now - previouslyEnqueuedTime < TimeSpan.FromSeconds(3))
                )
            {
                return;
            }

            if (cHelperFiles.ContainsInvalidPathCharacters(e.FullPath))
            {
                return;
            }

            //Exclusion system. By doing it on the file watcher side we don't clutter the internal model. This should be done on all watcher systems too (not just this one)
            var path = e.FullPath;
            // Substring match anywhere in the full path, ignoring case. The keyword "node_modules"
            // excludes C:\p\node_modules\x.js. An empty keyword list excludes nothing.
            for (int i = 0; i < MainSettings.Instance.ExcludedWatcherKeywords.Count; i++)
            {
                if (path.IndexOf(MainSettings.Instance.ExcludedWatcherKeywords[i], StringComparison.OrdinalIgnoreCase) != -1)
                {
                    //ignore that file, it's excluded and could slow things down or cause another watcher reset if left unchecked
                    return;
                }
            }

            previouslyEnqueuedTime = DateTime.Now;
            fileQueue.Enqueue(e);
            previouslyEnqueued = e;
        }

        /// <summary>
        /// Renames skip the repeat check. Both the old and new path must be free of invalid
        /// characters, but only the new path is checked against exclusions. Any exception here is
        /// swallowed.
        /// </summary>
        private void LogFileRenamed(object sender, RenamedEventArgs e)
        {
            try
            {
                if (cHelperFiles.ContainsInvalidPathCharacters(e.FullPath) || cHelperFiles.ContainsInvalidPathCharacters(e.OldFullPath))
                {
                    return;
                }

                //Exclusion system. By doing it on the file watcher side we don't clutter the internal model. This should be done on all watcher systems too (not just this one)
                for (int i = 0; i < MainSettings.Instance.ExcludedWatcherKeywords.Count; i++)
                {
                    if (e.FullPath.IndexOf(MainSettings.Instance.ExcludedWatcherKeywords[i], StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        //ignore that file, it's excluded and could slow things down or cause another watcher reset if left unchecked
                        return;
                    }
                }

                fileQueue.Enqueue(e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Drains the queue until TryDequeue reports it empty.
        /// </summary>
        private void ClearFileQueue()
        {
            while (fileQueue.TryDequeue(out FileSystemEventArgs item))
            {
                //just dequeue everything
            }
        }

        /// <summary>
        /// Does nothing until paths holds at least one entry. Stop must run before Init so the
        /// previous watchers and dispatcher thread are released before new ones are created.
        /// </summary>
        public void Restart()
        {
            if (paths == null || paths.Length == 0)
            {
                return;
            }

            Stop();

            Init(paths.Length);

            ClearFileQueue();

            for (int i = 0; i < _watchers.Length; i++)
            {
                _watchers[i].EnableRaisingEvents = false;

                // Setting Path throws for a directory that doesn't exist. Catching per watcher
                // leaves only that watcher disabled while the rest still start.
                try
                {
                    _watchers[i].Path = paths[i];
                    _watchers[i].EnableRaisingEvents = true;
                }
                catch { }
            }
        }

        public void SetPathsAndStart(string[] path)
        {
            this.paths = path;
            Restart();
        }

        /// <summary>
        /// Starts a background thread running a dispatcher loop, then builds total watchers with
        /// handlers but no Path and events off. Restart enables them later.
        /// </summary>
        public void Init(int total)
        {
            ManualResetEvent changeDispatcherStarted = new ManualResetEvent(false);
            Action changeThreadHandler = () =>
            {
                changeDispatcher = Dispatcher.CurrentDispatcher;
                changeDispatcherStarted.Set();
                Dispatcher.Run();
            };

            var changeThread = new Thread(() => { changeThreadHandler(); });
            changeThread.IsBackground = true;
            changeThread.Start();
            // Blocks until the new thread has stored changeDispatcher, so no watcher handler can
            // reach a null dispatcher.
            changeDispatcherStarted.WaitOne();

            _watchers = new FileSystemWatcher[total];

            for (int i = 0; i < _watchers.Length; i++)
            {
                _watchers[i] = new FileSystemWatcher();
                // Directory-name changes aren't in the filter, so only file names, sizes and write
                // times are reported.
                _watchers[i].NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;

                // Invoke is synchronous: the watcher's callback thread waits until LogFileAdd
                // finishes on the dispatcher thread.
                _watchers[i].Created += new FileSystemEventHandler(
                    (object sender, FileSystemEventArgs e) =>
                             changeDispatcher.Invoke(() => LogFileAdd(sender, e)));


                _watchers[i].Deleted += new FileSystemEventHandler(
                    (object sender, FileSystemEventArgs e) =>
                    changeDispatcher.Invoke(() => LogFileAdd(sender, e))
                    );

                _watchers[i].Changed += new FileSystemEventHandler(
                   (object sender, FileSystemEventArgs e) =>
                   changeDispatcher.Invoke(() => LogFileAdd(sender, e))
                   );

                _watchers[i].Renamed += new RenamedEventHandler(
                    (object sender, RenamedEventArgs e) =>
                    changeDispatcher.Invoke(() => LogFileRenamed(sender, e))
                    );

                // watch for errors
                _watchers[i].Error += new ErrorEventHandler(LogBufferError);
                _watchers[i].IncludeSubdirectories = true;

                _watchers[i].InternalBufferSize = 64 * 1024;  //Should always be multiple of 4;
            }
        }

        /// <summary>
        /// Buffer overflows and other watcher failures are only logged here; the watchers are not
        /// restarted.
        /// </summary>
        private void LogBufferError(object sender, ErrorEventArgs e)
        {
            Log.Error(e.GetException(), "Error in File System Watcher (Known issue)");
        }

        /// <summary>
        /// Disables each watcher before disposing it, empties the queue, and ends the dispatcher
        /// loop so its background thread can finish.
        /// </summary>
        public void Stop()
        {
            if (_watchers != null)
            {
                for (int i = 0; i < _watchers.Length; i++)
                {
                    _watchers[i].EnableRaisingEvents = false;

                    _watchers[i].Dispose();
                    _watchers[i] = null;
                }
            }

            ClearFileQueue();

            // The null-conditional covers a Stop before any Init. The HasShutdownStarted check
            // avoids a second shutdown request.
            if (changeDispatcher?.HasShutdownStarted == false)
            {
                changeDispatcher.InvokeShutdown();
            }

            changeDispatcher = null;
        }
    }
}
