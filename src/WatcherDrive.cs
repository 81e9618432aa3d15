/*
 * Derives from FSWBase and records file additions and removals under a watched path in two queues.
 * OnAdded and OnRemoved post to the WPF dispatcher, and there they set IsBusy and add the event's
 * path to addQueue or delQueue under a lock on that list. Events arriving while ignoreAwhile is
 * set, events flagged as errors and events for folders are dropped. SetPathAndStart replaces Watch
 * with the single path and calls Start, and StopAndClear stops the watcher and empties both
 * queues.
 */
using myoddweb.directorywatcher;
using myoddweb.directorywatcher.interfaces;
using System.Windows;
using System.Runtime.Remoting.Lifetime;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Melratra
{
    public class WatcherDrive : FSWBase
    {

        Watcher watcher;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearFileQueue()
        {
            // Each queue is locked on its own list, the same object the callbacks lock when
            // adding, so no add interleaves with the clear.
            lock (delQueue)
                delQueue.Clear();
            lock (addQueue)
                addQueue.Clear();
        }

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WatcherDrive()
        {
        }
        #endregion Constructors

        /// <summary>
        /// Set the new path and start the watcher.
        /// </summary>
        /// <param name="path"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetPathAndStart(string path)
        {
            // Replaces any previous watch list with this one path.
            Watch = new[] { path };
            Start();
        }

        /// <summary>
        /// Stop the watcher.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopAndClear()
        {
            // When watcher is null the stop is skipped, but the queues are still cleared.
            watcher?.Stop();

            // clear our list.
            ClearFileQueue();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetBusy()
        {
            // Clears the busy flag that the add and remove callbacks set.
            IsBusy = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Restart()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private System.Threading.Tasks.Task OnRenamed(IRenamedFileSystemEvent e,CancellationToken c)
        {
            // Renames are ignored; Task.Delay(0) returns an already completed task.
            return System.Threading.Tasks.Task.Delay(0);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private System.Threading.Tasks.Task OnAdded(IFileSystemEvent e, CancellationToken c)
        {
            // Checked before dispatching, so events during the ignore period are never queued.
            if (this.ignoreAwhile)
                return System.Threading.Tasks.Task.Delay(0);

            if (e.Error == false && e.IsFile)
            {
                // BeginInvoke does not wait: the path is queued later on the UI thread, after this
                // method has already returned its completed task.
                _ = System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                 {
                     IsBusy = true;
                     lock (addQueue)
                         addQueue.Add(e.Path);
                 });
            }
            return System.Threading.Tasks.Task.Delay(0);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        private System.Threading.Tasks.Task OnRemoved(IFileSystemEvent e, CancellationToken c)
        {
            if (this.ignoreAwhile)
                return System.Threading.Tasks.Task.Delay(0);

            // Same filter as OnAdded: only successful file events are queued.
            if (e.Error == false && e.IsFile)
            {

                _ = System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                 {
                     IsBusy = true;
                     lock (delQueue)
                         delQueue.Add(e.Path);
                 });

            }
            return System.Threading.Tasks.Task.Delay(0);
        }


    }
}
