using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Melratra
{
    /// <summary>
    /// Talks to the QuickLook previewer: it listens on a named pipe of the user's session for
    /// lines of the form "message|path" (QuickLook.App.PipeMessages.Invoke shows the path,
    /// ...Close closes the preview).
    /// </summary>
    internal static class QuickLookAdapter
    {
        private const string ProcessName = "QuickLook";
        private const int ConnectTimeoutMs = 500;

        private static readonly string PipeName = "QuickLook.App.Pipe." + WindowsIdentity.GetCurrent().User?.Value;

        /// <summary>
        /// Sends the message with the path; false when QuickLook does not answer on its pipe.
        /// </summary>
        internal static bool SendMessage(string pipeMessage, string path)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    client.Connect(ConnectTimeoutMs);
                    using (var writer = new StreamWriter(client))
                    {
                        writer.WriteLine(pipeMessage + "|" + path);
                        writer.Flush();
                    }
                }
                return true;
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Serilog.Log.Error("QuickLook did not take the message " + pipeMessage + ": " + ex.Message);
                return false;
            }
        }

        internal static Task<bool> IsQuickLookRunning()
        {
            return Task.Run(() => GetQuickLookProcessIds().Length > 0);
        }

        /// <summary>
        /// True while QuickLook shows a preview, that is while it has a visible window.
        /// </summary>
        internal static bool IsQuickLookOpen()
        {
            uint[] processIds = GetQuickLookProcessIds();
            if (processIds.Length == 0)
                return false;

            bool open = false;
            EnumWindows((hwnd, lParam) =>
            {
                if (HelperWindow.IsWindowVisible(hwnd))
                {
                    Vanara.PInvoke.User32.GetWindowThreadProcessId(hwnd, out uint processId);
                    if (processIds.Contains(processId))
                    {
                        open = true;
                        return false;
                    }
                }
                return true;
            }, IntPtr.Zero);
            return open;
        }

        private static uint[] GetQuickLookProcessIds()
        {
            Process[] processes = Process.GetProcessesByName(ProcessName);
            uint[] ids = processes.Select(p => (uint)p.Id).ToArray();
            foreach (Process process in processes)
                process.Dispose();
            return ids;
        }

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);
    }
}
