using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Melratra
{
    /// <summary>
    /// The task schedulers that run shell work (icons, thumbnails, metadata, folder sizes and
    /// previews) on dedicated background threads in the single-threaded apartment, as the shell's
    /// COM objects require. Each kind of work has its own queue, so a slow one does not hold up
    /// the others.
    /// </summary>
    internal static class FactorySTA
    {
        internal static readonly StaTaskScheduler MyStaIcon = new StaTaskScheduler("Icon", 1);
        internal static readonly StaTaskScheduler MyStaThumb = new StaTaskScheduler("Thumb", 1);
        internal static readonly StaTaskScheduler MyStaMetadata = new StaTaskScheduler("Metadata", 1);
        internal static readonly StaTaskScheduler MyStaFolderSize = new StaTaskScheduler("FolderSize", 1);
        internal static readonly StaTaskScheduler MyStaPreview = new StaTaskScheduler("Preview", 1);

        /// <summary>
        /// Runs queued tasks in order on its own STA threads.
        /// </summary>
        internal sealed class StaTaskScheduler : TaskScheduler
        {
            private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
            private readonly List<Thread> _threads = new List<Thread>();

            internal StaTaskScheduler(string name, int threadCount)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    var thread = new Thread(Run)
                    {
                        IsBackground = true,
                        Name = "STA " + name,
                    };
                    thread.SetApartmentState(ApartmentState.STA);
                    _threads.Add(thread);
                    thread.Start();
                }
            }

            public override int MaximumConcurrencyLevel => _threads.Count;

            /// <summary>
            /// Drops the tasks still waiting in the queue (they never run); the running ones go
            /// on.
            /// </summary>
            internal void ClearTasks()
            {
                while (_tasks.TryTake(out _))
                {
                }
            }

            private void Run()
            {
                foreach (Task task in _tasks.GetConsumingEnumerable())
                    TryExecuteTask(task);
            }

            protected override void QueueTask(Task task) => _tasks.Add(task);

            /// <summary>
            /// A task runs inline only when asked from one of this scheduler's own threads.
            /// </summary>
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                return _threads.Contains(Thread.CurrentThread) && TryExecuteTask(task);
            }

            protected override IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();
        }
    }
}
