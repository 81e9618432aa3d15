using Alphaleonis.Win32.Filesystem;
using Melratra.V4;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Melratra
{
    /// <summary>
    /// Keeps the local thumbnail database in step with moved and deleted items, and regenerates
    /// thumbnails on one background STA thread (the shell's thumbnail handlers need one), one job
    /// after the other. The thread is started with the first job and ends with the program.
    /// </summary>
    internal static class ThumbnailManager
    {
        private static readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>();
        private static readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private static readonly object threadLock = new object();
        private static Thread processingThread;

        /// <summary>
        /// Drops the stored thumbnails of the item and of everything under it.
        /// </summary>
        public static void RemoveThumbsOfAllChildren(string path)
        {
            ThumbsDb.Instance.RemoveThumbsStartingWith(path);
        }

        /// <summary>
        /// Extracts the thumbnails of the items anew (both sizes), replacing the stored ones; the
        /// items show them when done.
        /// </summary>
        public static void RegenerateThumbnails(List<FileFolderDataBase> items)
        {
            Enqueue(() =>
            {
                foreach (var item in items)
                {
                    if (cancellation.IsCancellationRequested)
                        return;
                    item.RegenerateThumb();
                }
            });
        }

        /// <summary>
        /// Extracts anew and stores the thumbnails of the folder and of every file and folder
        /// under it (or of the one file, when path is a file), and tells when done.
        /// </summary>
        public static void GetAllThumbsRecursively(string path)
        {
            Enqueue(() =>
            {
                if (!Directory.Exists(path))
                {
                    new FileFolderData(new FileInfo(path)).RegenerateThumb();
                    return;
                }

                var folder = new DirectoryInfo(path);
                new FileFolderData(folder).RegenerateThumb();
                int count = 1;
                foreach (FileSystemInfo fsi in folder.EnumerateFileSystemInfos(DirectoryEnumerationOptions.FilesAndFolders | DirectoryEnumerationOptions.Recursive | DirectoryEnumerationOptions.ContinueOnException))
                {
                    if (cancellation.IsCancellationRequested)
                        return;
                    new FileFolderData(fsi).RegenerateThumb();
                    count++;
                }
                MyEventAggregator.LogMessage2("Thumbnails regenerated for " + count + " items in {0}", path);
            });
        }

        /// <summary>
        /// Called on exit: the job running stops after its current item, and no other starts.
        /// </summary>
        public static void StopProcessingThread()
        {
            lock (threadLock)
            {
                cancellation.Cancel();
                jobs.CompleteAdding();
            }
        }

        private static void Enqueue(Action job)
        {
            lock (threadLock)
            {
                if (jobs.IsAddingCompleted)
                    return;

                jobs.Add(job);
                if (processingThread == null)
                {
                    processingThread = new Thread(ProcessJobs)
                    {
                        IsBackground = true,
                        Name = "ThumbnailManager"
                    };
                    processingThread.SetApartmentState(ApartmentState.STA);
                    processingThread.Start();
                }
            }
        }

        private static void ProcessJobs()
        {
            try
            {
                foreach (Action job in jobs.GetConsumingEnumerable(cancellation.Token))
                {
                    try
                    {
                        job();
                    }
                    catch (Exception ex)
                    {
                        Telemetry.TrackException(ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
