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
        internal static readonly StaTaskScheduler MyStaIcon = new StaTaskScheduler("Icon");
        internal static readonly StaTaskScheduler MyStaThumb = new StaTaskScheduler("Thumb");
        internal static readonly StaTaskScheduler MyStaMetadata = new StaTaskScheduler("Metadata");
        internal static readonly StaTaskScheduler MyStaFolderSize = new StaTaskScheduler("FolderSize");
        internal static readonly StaTaskScheduler MyStaPreview = new StaTaskScheduler("Preview");

        /// <summary>
        /// Runs queued tasks in order on its own STA thread.
        /// </summary>
        internal sealed class StaTaskScheduler : TaskScheduler
        {
            private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
            private readonly Thread _thread;

            internal StaTaskScheduler(string name)
            {
                _thread = new Thread(Run)
                {
                    IsBackground = true,
                    Name = "STA " + name,
                };
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
            }

            public override int MaximumConcurrencyLevel => 1;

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
            /// A task runs inline only when asked from this scheduler's own thread.
            /// </summary>
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
            {
                return Thread.CurrentThread == _thread && TryExecuteTask(task);
            }

            protected override IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();
        }
    }
}
