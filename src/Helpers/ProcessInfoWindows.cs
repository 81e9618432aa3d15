/*
 * Builds a ProcessInfo for a Windows process by opening a limited handle and reading its start
 * time, image path, owner and session id. The two public Create overloads differ only in where the
 * start time comes from. Both go through the generic Create, which returns null when the handle is
 * invalid and disposes the handle in every case.
 */
using Microsoft.Win32.SafeHandles;

using System;
using System.IO;

namespace Melratra.Helpers
{
    /// <summary>Provides Windows-specific information about a process. Allows getting path to the executable, and detecting session changes.</summary>
    internal class ProcessInfoWindows : ProcessInfo
    {
        /// <summary>
        /// The start time comes from the RM_PROCESS_INFO record, not from the handle. The uint
        /// process id is cast to int.
        /// </summary>
        public static ProcessInfoWindows Create(NativeMethods.RM_PROCESS_INFO pi)
            => Create<NativeMethods.RM_PROCESS_INFO>((int)pi.Process.dwProcessId, pi,
                (pid, _, data) =>
                new ProcessInfoWindows(pid, data.GetStartTime())
            );

        /// <summary>
        /// The start time is read through the opened handle; the generic data argument is ignored.
        /// </summary>
        public static ProcessInfoWindows Create(int processId) => Create<int>(processId, 0,
            (pid, handle, _) => new ProcessInfoWindows(pid, NativeMethods.GetProcessStartTime(handle))
            );

        /// <summary>
        /// createInstance runs only on a valid handle, so callers must expect null. The using block
        /// closes the handle after all fields are read.
        /// </summary>
        private static ProcessInfoWindows Create<T>(int processId, T data, Func<int, SafeProcessHandle, T, ProcessInfoWindows> createInstance)
        {
            using (var processHandle = NativeMethods.OpenProcessLimited(processId))
            {
                if (!processHandle.IsInvalid)
                {
                    var pi = createInstance(processId, processHandle, data);

                    var path = NativeMethods.GetProcessImagePath(processHandle);
                    pi.ExecutableFullPath = NativeMethods.GetProcessImagePath(processHandle);
                    pi.Owner = NativeMethods.GetProcessOwner(processHandle);
                    // Both names hold the file-name part of the path, e.g. C:\Tools\app.exe gives
                    // app.exe.
                    pi.ExecutableName = Path.GetFileName(path);
                    pi.ApplicationName = Path.GetFileName(path);

                    // The session is looked up by process id rather than through the handle.
                    pi.SessionId = NativeMethods.GetProcessSessionId(processId);
                    return pi;
                }
                return null;
            }
        }

        // Prevent direct instantiation of the class
        private ProcessInfoWindows(int processId, DateTime startTime) : base(processId, startTime) { }
    }
}
