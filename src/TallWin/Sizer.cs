/*
 * Keeps a WPF window pinned vertically to its monitor through Win32 calls. WndProcDocked has the
 * HwndSourceHook signature, so it can be added to a window's HwndSource. It pads the client area
 * on WM_NCCALCSIZE, clamps the drag rectangle on WM_SIZING to the work area's top and bottom, and
 * forces the top edge to y = 0 on WM_WINDOWPOSCHANGING. FixWindowSize does a one-off move that
 * stretches the window to the full monitor height while keeping its left edge and width. Both
 * paths find the monitor with MonitorFromWindow and read its rectangles with GetMonitorInfo, and
 * the class keeps no state between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;

namespace Melratra.TallWin
{
    static class Sizer
    {
        // monitor flags
        private static readonly int MONITOR_DEFAULTTOPRIMARY = 0x00000001;
        /// <summary>
        /// Makes MonitorFromWindow return the closest monitor when the window lies on none, so the
        /// lookups below still get a monitor for an off-screen window.
        /// </summary>
        private static readonly int MONITOR_DEFAULTTONEAREST = 0x00000002;
        // sizing messages
        private const int WM_SIZING = 0x0214; // 532
        /// <summary>
        /// For this message lParam points to a WINDOWPOS that can be edited before the move takes
        /// effect.
        /// </summary>
        private const int WM_WINDOWPOSCHANGING = 0x0046; // 70
        /// <summary>
        /// For this message lParam points to a RECT, or to NCCALCSIZE_PARAMS whose first member is
        /// a RECT, so reading one RECT from it works in both cases.
        /// </summary>
        private const int WM_NCCALCSIZE = 0x0083; // 131
        private const int WM_SYSCOMMAND = 0x0112; // 274

        // sizing actions - unsupported, using default handlers instead
        private enum ResizeDirection
        {
            Left = 0xF001,
            Right = 0xF002,
            Top = 0xF003,
            TopLeft = 0xF004,
            TopRight = 0xF005,
            Bottom = 0xF006,
            BottomLeft = 0xF007,
            BottomRight = 0xF008
        }

        // POINT aka POINTAPI
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        // RECT structure required by WINDOWPOS structure
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// Field order must match the native RECT because Marshal copies it by position; width
            /// is right - left and height is bottom - top.
            /// </summary>
            public int left;
            public int top;
            public int right;
            public int bottom;
        };

        // WINDOWPOS structure
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            // Window handle
            public IntPtr hwnd;
            // Placement-order handle
            public IntPtr hwndInsertAfter;
            // Horizontal position
            public int x;
            // Vertical position
            public int y;
            // Width
            public int cx;
            // Height
            public int cy;
            // Window position flags
            public uint flags;
        }

        /// <summary>
        /// rcMonitor is the whole monitor and rcWork the part not covered by the taskbar; cbSize
        /// must hold the struct size before GetMonitorInfo is called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MONITORINFO
        {
            public Int32 cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public Int32 dwFlags;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, Int32 dwFlags);

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// Fills the outer window rectangle in screen coordinates and returns false when it can't.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetWindowRect
        (
            IntPtr hwnd,
            ref RECT rectangle
        );




        // This function process the windows messages
        // It keeps the window docked to the full height of the work area
        public static IntPtr WndProcDocked //Body
        (
            IntPtr hwnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled
        )
        {
            // Every branch returns IntPtr.Zero, so whether WPF still passes the message to default
            // processing depends only on handled. That flag is set for every WM_NCCALCSIZE, and
            // for WM_SIZING only when the hwnd has a Window as its root visual.
            switch (msg)
            {
                case WM_NCCALCSIZE:
                    {
                        // Handling the message and returning zero makes the client area cover the
                        // whole proposed rectangle, so no system frame is drawn.
                        handled = true;

                        // This affects custom app bar redraw. 
                        // If you want to resize the app bar, you need to Save*, Remove*, SHAppBarMessage Set, SHAppBarMessage Add (see application.cs) 
                        // It also fixes task bar being left when deskband is hidden
                        RECT rectangle = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
                        // Example: a proposed rectangle with bottom 1040 becomes 1041, one pixel
                        // past the window's own bottom edge.
                        rectangle.bottom += 1;
                        // Writes the enlarged rectangle back into the buffer Windows reads once
                        // the handler returns.
                        Marshal.StructureToPtr(rectangle, lParam, true);
                    }
                    break;

                case WM_SIZING:
                    {
                        // lParam points to the drag rectangle in screen coordinates; whatever is
                        // written back becomes the size Windows applies.
                        RECT rectangle = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));

                        Window window = (Window)HwndSource.FromHwnd(hwnd).RootVisual;
                        if (window != null)
                        {
                            // Position window on top of monitor, preserving x position
                            IntPtr hMonitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                            MONITORINFO info = new MONITORINFO();
                            info.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
                            GetMonitorInfo(hMonitor, ref info);
                            RECT dockedRect = info.rcWork; // excludes taskbar
                            RECT fullRect = info.rcMonitor; // does not exclude taskbar

                            rectangle.left = rectangle.left;
                            // Only top and bottom change, so side edges drag freely while the top
                            // and bottom snap back. Example: work area top 0, bottom 1040, drag
                            // rectangle top 200, bottom 600 gives top 0, bottom 1040.
                            rectangle.top = dockedRect.top;
                            rectangle.right = rectangle.right;
                            rectangle.bottom = dockedRect.bottom;

                            Marshal.StructureToPtr(rectangle, lParam, false);
                            // Set only after the rectangle is rewritten; without a Window root
                            // visual the message goes on to default handling untouched.
                            handled = true;
                        }
                    }
                    break;

                case WM_WINDOWPOSCHANGING: // pos changing
                        Window window2 = (Window)HwndSource.FromHwnd(hwnd).RootVisual;
                        if (window2 != null)
                        {
                            var pos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));

                            POINT point;
                            GetCursorPos(out point);

                            pos.y = point.y - 8;

                            // Force top position
                            pos.y = 0;

                            // x, cx, cy and flags pass through unchanged, and handled stays false,
                            // so default processing sees the edited struct.
                            Marshal.StructureToPtr(pos, lParam, true);
                        }
                    break;

                // Matched but not handled, so system commands go on to default handling.
                case WM_SYSCOMMAND:
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Unlike WM_SIZING, which clamps to the work area, this uses rcMonitor, so the window
        /// spans the taskbar's height too. Example: left 100, right 400 on a monitor from top 0 to
        /// bottom 1080 gives MoveWindow(100, 0, 300, 1080).
        /// </summary>
        internal static void FixWindowSize(IntPtr handle)
        {
            RECT rectangle = new RECT();
            // If the rectangle can't be read, the window is left where it is.
            if (!GetWindowRect(handle, ref rectangle))
            {
                return;
            }
            // Position window preserving x position
            IntPtr hMonitor = MonitorFromWindow(handle, MONITOR_DEFAULTTONEAREST);
            MONITORINFO info = new MONITORINFO();
            // GetMonitorInfo needs the struct size in cbSize to know which layout to fill.
            info.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            GetMonitorInfo(hMonitor, ref info);
            RECT dockedRect = info.rcWork; // excludes taskbar
            RECT fullRect = info.rcMonitor; // does not exclude taskbar
            MoveWindow(handle, rectangle.left, fullRect.top, rectangle.right - rectangle.left, fullRect.bottom - fullRect.top, true);
        }
    }
}
