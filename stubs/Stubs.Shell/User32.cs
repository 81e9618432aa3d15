// Stands in for Vanara.PInvoke.User32 (the User32.dll part of the Vanara library), which no
// registry here serves: window placement and rectangle, foreground window, keys, system metrics
// and the menu calls the program makes. Each member calls user32.dll.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Vanara.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        private const string Lib = "user32.dll";

        /// <summary>WINDOWPLACEMENT.flags.</summary>
        [Flags]
        public enum WindowPlacementFlags : uint
        {
            WPF_RESTORETOMAXIMIZED = 0x0002,
        }

        /// <summary>Index for GetSystemMetrics.</summary>
        public enum SystemMetric
        {
            SM_SWAPBUTTON = 23,
        }

        /// <summary>MENUITEMINFO.fMask.</summary>
        [Flags]
        public enum MenuItemInfoMask : uint
        {
            MIIM_ID = 0x00000002,
            MIIM_SUBMENU = 0x00000004,
            MIIM_STRING = 0x00000040,
            MIIM_BITMAP = 0x00000080,
            MIIM_FTYPE = 0x00000100,
        }

        /// <summary>MENUITEMINFO.fType.</summary>
        [Flags]
        public enum MenuItemType : uint
        {
            MFT_STRING = 0x00000000,
            MFT_SEPARATOR = 0x00000800,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public uint length;
            public WindowPlacementFlags flags;
            public ShowWindowCommand showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        /// <summary>The Unicode MENUITEMINFO; dwTypeData points at a caller's buffer.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MENUITEMINFO
        {
            public uint cbSize;
            public MenuItemInfoMask fMask;
            public MenuItemType fType;
            public uint fState;
            public uint wID;
            public HMENU hSubMenu;
            public HBITMAP hbmpChecked;
            public HBITMAP hbmpUnchecked;
            public IntPtr dwItemData;
            public StrPtrAuto dwTypeData;
            public uint cch;
            public HBITMAP hbmpItem;
        }

        /// <summary>An owned menu handle, destroyed when released.</summary>
        public class SafeHMENU : SafeHandleZeroOrMinusOneIsInvalid
        {
            private SafeHMENU() : base(true)
            {
            }

            public static implicit operator HMENU(SafeHMENU h) => h == null ? HMENU.NULL : new HMENU(h.DangerousGetHandle());

            protected override bool ReleaseHandle() => NativeDestroyMenu(handle);
        }

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(HWND hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPlacement(HWND hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport(Lib)]
        public static extern HWND GetForegroundWindow();

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(HWND hWnd);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(HWND hWnd, out RECT lpRect);

        [DllImport(Lib)]
        public static extern short GetAsyncKeyState(int vKey);

        [DllImport(Lib, SetLastError = true)]
        public static extern HWND GetOpenClipboardWindow();

        [DllImport(Lib, SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(HWND hWnd, out uint lpdwProcessId);

        [DllImport(Lib)]
        public static extern int GetSystemMetrics(SystemMetric nIndex);

        [DllImport(Lib, SetLastError = true)]
        public static extern SafeHMENU CreatePopupMenu();

        /// <summary>Destroys the menu now; the handle is then closed so it is not destroyed twice.</summary>
        public static bool DestroyMenu(SafeHMENU hMenu)
        {
            bool ret = NativeDestroyMenu(hMenu.DangerousGetHandle());
            hMenu.SetHandleAsInvalid();
            return ret;
        }

        [DllImport(Lib, SetLastError = true)]
        public static extern int GetMenuItemCount(HMENU hMenu);

        [DllImport(Lib, EntryPoint = "GetMenuItemInfoW", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMenuItemInfo(HMENU hmenu, uint item, [MarshalAs(UnmanagedType.Bool)] bool fByPosition, ref MENUITEMINFO lpmii);

        [DllImport(Lib, EntryPoint = "DestroyMenu", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeDestroyMenu(IntPtr hMenu);
    }
}
