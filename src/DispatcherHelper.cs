using System;
using System.Windows;
using System.Windows.Threading;

namespace Melratra
{
    /// <summary>
    /// Runs work on the UI thread and lets the UI thread's dispatcher catch up with queued work.
    /// </summary>
    internal static class DispatcherHelper
    {
        /// <summary>
        /// Runs the action on the UI thread and returns when it has run. On the UI thread, or
        /// with no WPF application (tests), it runs at once on the calling thread.
        /// </summary>
        internal static void RunOnMainThread(Action action)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Processes all the work queued on the object's dispatcher down to Background priority:
        /// bindings, layout, rendering and input, so that the items and sizes just set are in
        /// place when it returns.
        /// </summary>
        internal static void FlushDispatcher(DispatcherObject obj)
        {
            obj.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        /// <summary>
        /// A lighter flush, down to Loaded priority: bindings, layout and rendering, leaving input
        /// queued.
        /// </summary>
        internal static void FlushDispatcherTemp(DispatcherObject obj)
        {
            obj.Dispatcher.Invoke(DispatcherPriority.Loaded, new Action(() => { }));
        }
    }
}
