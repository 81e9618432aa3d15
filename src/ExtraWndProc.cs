using System;
using System.Runtime.InteropServices;

namespace Melratra
{
    /// <summary>
    /// Window message structures and window style changes used from window hooks.
    /// </summary>
    internal static class ExtraWndProc
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_APPWINDOW = 0x00040000;

        /// <summary>The size and position change that WM_WINDOWPOSCHANGING/CHANGED carry.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public uint flags;
        }

        /// <summary>
        /// Makes the window a tool window, which Alt+Tab and the taskbar leave out.
        /// </summary>
        internal static void HideWindowFromAltTab(IntPtr handle)
        {
            int exStyle = HelperWindow.GetWindowLong(handle, GWL_EXSTYLE);
            HelperWindow.SetWindowLong(handle, GWL_EXSTYLE, (exStyle | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW);
        }
    }
}
