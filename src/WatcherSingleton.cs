using System;
using System.Collections.Concurrent;
using System.IO;

namespace Melratra
{
    /// <summary>
    /// Changes that the program makes itself and reports here, so every pane showing the folder
    /// picks them up at its next flush without waiting for a file system watcher. The log only
    /// grows: each pane remembers how far it has read it (FilesListBox.lastWatcherIndex).
    /// </summary>
    class WatcherSingleton
    {
        private static readonly Lazy<WatcherSingleton> lazy =
            new Lazy<WatcherSingleton>(() => new WatcherSingleton());

        public static WatcherSingleton Instance { get { return lazy.Value; } }

        private readonly ConcurrentQueue<FileSystemEventArgs> changesCol = new ConcurrentQueue<FileSystemEventArgs>();

        /// <summary>
        /// Events in the order they were reported, of the same type the watchers queue.
        /// </summary>
        public ConcurrentQueue<FileSystemEventArgs> ChangesCollection { get => changesCol; }

        /// <summary>
        /// Logs a change at path: a new folder (SHCNE_MKDIR) as Created, any other notification as
        /// Changed.
        /// </summary>
        public void Add(ShellNotifications.SHCNE notification, string path)
        {
            var changeType = notification == ShellNotifications.SHCNE.SHCNE_MKDIR ? WatcherChangeTypes.Created : WatcherChangeTypes.Changed;

            ChangesCollection.Enqueue(new FileSystemEventArgs(changeType, Path.GetDirectoryName(path), Path.GetFileName(path)));
        }
    }
}
