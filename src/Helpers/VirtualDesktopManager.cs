namespace Melratra.Helpers {
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Interop;

    /// <summary>
    /// Class VirtualDesktopManager.
    /// https://code.msdn.microsoft.com/windowsdesktop/C-Virtual-Desktop-2ea0398c.
    /// </summary>
    public class VirtualDesktopManager {

        /// <summary>
        /// The cmanager
        /// </summary>
        private CVirtualDesktopManager cmanager;

        /// <summary>
        /// The manager
        /// </summary>
        private IVirtualDesktopManager manager;

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualDesktopManager" /> class.
        /// </summary>
        public VirtualDesktopManager() {
            this.cmanager = new CVirtualDesktopManager();
            // The cast throws InvalidCastException when the created object does not expose
            // IVirtualDesktopManager, so a failure surfaces here in the constructor.
            this.manager = (IVirtualDesktopManager)this.cmanager;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="VirtualDesktopManager" /> class.
        /// </summary>
        ~VirtualDesktopManager() {
            this.manager = null;
            this.cmanager = null;
        }

        /// <summary>
        /// Determines whether [is window on current virtual desktop] [the specified top level window].
        /// </summary>
        /// <param name="TopLevelWindow">The top level window.</param>
        /// <returns><c>true</c> if [is window on current virtual desktop] [the specified top level window]; otherwise, <c>false</c>.</returns>
        public bool IsWindowOnCurrentVirtualDesktop(IntPtr TopLevelWindow) {
            int result = 0;
            int id = this.manager.IsWindowOnCurrentVirtualDesktop(TopLevelWindow, out result);
            // ThrowExceptionForHR throws only for failure HRESULTs; a positive success code falls
            // through and result is read.
            if (id != 0) {
                Marshal.ThrowExceptionForHR(id);
            }

            // The result comes back as an int, and any nonzero value means the window is on the
            // current desktop.
            return result != 0;
        }

        /// <summary>
        /// Gets the window desktop identifier.
        /// </summary>
        /// <param name="TopLevelWindow">The top level window.</param>
        /// <returns>Guid.</returns>
        /// <exception cref="COMException">Marshal.ThrowExceptionForHR(id)</exception>
        public Guid GetWindowDesktopId(IntPtr TopLevelWindow) {
            Guid result;
            int id = this.manager.GetWindowDesktopId(TopLevelWindow, out result);
            if (id != 0) {
                Marshal.ThrowExceptionForHR(id);
            }

            return result;
        }

        /// <summary>
        /// Moves the window to desktop.
        /// </summary>
        /// <param name="TopLevelWindow">The top level window.</param>
        /// <param name="CurrentDesktop">The current desktop.</param>
        /// <exception cref="COMException">Marshal.ThrowExceptionForHR(id)</exception>
        public void MoveWindowToDesktop(IntPtr TopLevelWindow, Guid CurrentDesktop) {
            int id = this.manager.MoveWindowToDesktop(TopLevelWindow, CurrentDesktop);
            if (id != 0) {
                Marshal.ThrowExceptionForHR(id);
            }
        }

        /// <summary>
        /// Moves the window to current desktop if needed.
        /// </summary>
        /// <param name="ocwin">The handle of the window.</param>
        public void MoveWindowToCurrentDesktopIfNeeded(IntPtr ocwin) {
            // Best-effort: every exception is swallowed and the move's HRESULT is discarded, so
            // this method never throws.
            try {
                // The foreground window's desktop is taken as the current one; if that lookup
                // fails, the temp-window fallback is used.
                IntPtr mainwindowHandle = HelperWindow.GetForegroundWindow();
                Guid tid;
                try {
                    tid = this.GetWindowDesktopId(mainwindowHandle);
                } catch {
                    tid = this.GetCurrentDesktopIdFailsafe();
                }

                int id = this.manager.MoveWindowToDesktop(ocwin, tid);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Gets the current desktop identifier.
        /// It creates a temp window since GetForegroundWindow does not work when minimized to tray.
        /// </summary>
        /// <returns>Guid.</returns>
        public Guid GetCurrentDesktopIdFailsafe() {
            // A WPF Window can only be created on an STA thread; elsewhere this constructor
            // throws.
            TempWindow win = new TempWindow();
            try {
                // Show must come first, because WindowInteropHelper.Handle is zero until the
                // window has been shown.
                win.Show();
                WindowInteropHelper winInterop = new WindowInteropHelper(win);
                return this.GetWindowDesktopId(winInterop.Handle);
            } finally {
                // Closed in finally so the temp window does not outlive a failed lookup.
                win.Close();
            }
        }

        /// <summary>
        /// Class TempWindow.
        /// Implements the <see cref="System.Windows.Window" />.
        /// Implements the <see cref="System.IDisposable" />.
        /// </summary>
        /// <seealso cref="System.Windows.Window" />
        /// <seealso cref="System.IDisposable" />
        public class TempWindow : System.Windows.Window, IDisposable {
            /// <summary>
            /// Initializes a new instance of the <see cref="TempWindow" /> class.
            /// </summary>
            public TempWindow() {
                // A 1x1 size and zero opacity keep the briefly shown window from being noticed.
                this.Height = 1;
                this.Width = 1;
                this.Opacity = 0;
            }

            /// <summary>
            /// Closes the window.
            /// </summary>
            public void Dispose() {
                this.Close();
            }
        }
    }
}
