using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Melratra
{
    /// <summary>
    /// Registration of a folder window in the shell's list of open folder windows
    /// (IShellWindows). When another program asks the shell to show a file in its folder
    /// (SHOpenFolderAndSelectItems) and that folder is open here, the shell finds the registered
    /// window, asks it for its browser and view, and hands the file to the view's SelectItem.
    /// </summary>
    public static class IShellWinReg
    {
        private const int SWC_BROWSER = 0x1;
        private const uint SVSI_SELECT = 0x1;
        private const int S_OK = 0;
        /// <summary>
        /// HRESULTs with the high bit set do not fit a positive int, hence unchecked.
        /// </summary>
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        private static readonly Guid CLSID_ShellWindows = new Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39");
        private static readonly Guid SID_STopLevelBrowser = new Guid("4C96BE40-915C-11CF-99D3-00AA004AE837");

        /// <summary>
        /// Registers a window as showing the folder; OnReceived gets the full path of each item
        /// the shell asks it to select. Cleanup takes the registration back.
        /// </summary>
        public class MonitorFolderCom
        {
            private readonly IntPtr _folderPidl;
            private readonly ShellBrowser _browser;
            private IShellWindows _shellWindows;
            private int _cookie;

            public event Action<string> OnReceived;

            public MonitorFolderCom(string folderPath, IntPtr hwnd)
            {
                // Zero means the shell cannot parse the path. The ID list belongs to this object
                // and is freed in Cleanup.
                _folderPidl = ILCreateFromPath(folderPath);
                if (_folderPidl == IntPtr.Zero)
                    throw new System.IO.FileNotFoundException("The shell does not know the folder", folderPath);

                _browser = new ShellBrowser(this, hwnd);
                _shellWindows = (IShellWindows)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ShellWindows));
                // Register takes the browser as IDispatch, which is why ShellBrowser is
                // AutoDispatch. The cookie identifies this registration for OnNavigate and Revoke.
                _shellWindows.Register(_browser, hwnd.ToInt32(), SWC_BROWSER, out _cookie);

                // The location is the folder's ID list, as a byte array.
                var pidlBytes = new byte[ILGetSize(_folderPidl)];
                Marshal.Copy(_folderPidl, pidlBytes, 0, pidlBytes.Length);
                object location = pidlBytes;
                // The shell matches a folder to a registered window by this location; without it
                // the window is never found.
                _shellWindows.OnNavigate(_cookie, ref location);
            }

            public void Cleanup()
            {
                // After the first call Cleanup does nothing, since _shellWindows is cleared.
                if (_shellWindows == null)
                    return;

                try
                {
                    // Revoke runs inside try, so the COM object and the ID list are released even
                    // if it throws.
                    _shellWindows.Revoke(_cookie);
                }
                finally
                {
                    Marshal.ReleaseComObject(_shellWindows);
                    _shellWindows = null;
                    // Select checks _shellWindows before touching _folderPidl, so it never uses
                    // this list after it is freed.
                    ShellInterop.ILFree(_folderPidl);
                }
            }

            internal void Select(IntPtr childPidl)
            {
                if (_shellWindows == null)
                    return;

                // The child ID list is relative to the folder and owned by the caller. ILCombine
                // allocates a new absolute list, which the finally block frees.
                IntPtr fullPidl = ILCombine(_folderPidl, childPidl);
                try
                {
                    var path = new StringBuilder(1024);
                    // This fails for items with no file-system path or longer than 1024
                    // characters; such items are not reported.
                    if (SHGetPathFromIDListEx(fullPidl, path, path.Capacity, 0))
                        OnReceived?.Invoke(path.ToString());
                }
                finally
                {
                    ShellInterop.ILFree(fullPidl);
                }
            }
        }

        /// <summary>
        /// The browser and its view that the shell talks to: both only pass on the items to
        /// select; everything else is not implemented.
        /// </summary>
        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.AutoDispatch)]
        public sealed class ShellBrowser : IOleServiceProvider, IShellBrowser, IShellView
        {
            private readonly MonitorFolderCom _owner;
            private readonly IntPtr _hwnd;

            internal ShellBrowser(MonitorFolderCom owner, IntPtr hwnd)
            {
                _owner = owner;
                _hwnd = hwnd;
            }

            public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
            {
                ppvObject = IntPtr.Zero;
                // Only the top-level-browser and IShellBrowser services are answered. Any other
                // service gets E_NOINTERFACE.
                if (guidService != SID_STopLevelBrowser && guidService != typeof(IShellBrowser).GUID)
                    return E_NOINTERFACE;

                // GetIUnknownForObject adds a reference. QueryInterface adds the caller's own, so
                // the finally block drops only the temporary one.
                IntPtr unknown = Marshal.GetIUnknownForObject(this);
                try
                {
                    return Marshal.QueryInterface(unknown, ref riid, out ppvObject);
                }
                finally
                {
                    Marshal.Release(unknown);
                }
            }

            public int GetWindow(out IntPtr phwnd)
            {
                // This is the same handle that was passed to Register.
                phwnd = _hwnd;
                return S_OK;
            }

            public int ContextSensitiveHelp(int fEnterMode) => E_NOTIMPL;

            public int QueryActiveShellView(out IntPtr ppshv)
            {
                // The same object also serves as its own active view. The returned pointer carries
                // a reference that the caller releases.
                ppshv = Marshal.GetComInterfaceForObject(this, typeof(IShellView));
                return S_OK;
            }

            public int SelectItem(IntPtr pidlItem, uint uFlags)
            {
                // Only requests carrying SVSI_SELECT are passed on; deselect and focus-only
                // requests are acknowledged but ignored.
                if (pidlItem != IntPtr.Zero && (uFlags & SVSI_SELECT) != 0)
                    _owner.Select(pidlItem);
                return S_OK;
            }

            /// <summary>
            /// Menus, status text, navigation and view-window calls are refused with E_NOTIMPL;
            /// only the window, the active view and selection are served.
            /// </summary>
            public int InsertMenusSB(IntPtr hmenuShared, IntPtr lpMenuWidths) => E_NOTIMPL;

            public int SetMenuSB(IntPtr hmenuShared, IntPtr holemenuRes, IntPtr hwndActiveObject) => E_NOTIMPL;

            public int RemoveMenusSB(IntPtr hmenuShared) => E_NOTIMPL;

            public int SetStatusTextSB(IntPtr pszStatusText) => E_NOTIMPL;

            public int EnableModelessSB(int fEnable) => E_NOTIMPL;

            public int TranslateAcceleratorSB(IntPtr pmsg, ushort wID) => E_NOTIMPL;

            public int BrowseObject(IntPtr pidl, uint wFlags) => E_NOTIMPL;

            public int GetViewStateStream(uint grfMode, out IntPtr ppStrm)
            {
                // Out pointers are cleared before refusing, so the caller never reads an
                // uninitialised value.
                ppStrm = IntPtr.Zero;
                return E_NOTIMPL;
            }

            public int GetControlWindow(uint id, out IntPtr phwnd)
            {
                phwnd = IntPtr.Zero;
                return E_NOTIMPL;
            }

            public int SendControlMsg(uint id, uint uMsg, IntPtr wParam, IntPtr lParam, out IntPtr pret)
            {
                pret = IntPtr.Zero;
                return E_NOTIMPL;
            }

            public int OnViewWindowActive(IntPtr pshv) => E_NOTIMPL;

            public int SetToolbarItems(IntPtr lpButtons, uint nButtons, uint uFlags) => E_NOTIMPL;

            public int TranslateAccelerator(IntPtr pmsg) => E_NOTIMPL;

            public int EnableModeless(int fEnable) => E_NOTIMPL;

            public int UIActivate(uint uState) => E_NOTIMPL;

            public int Refresh() => E_NOTIMPL;

            public int CreateViewWindow(IntPtr psvPrevious, IntPtr pfs, IntPtr psb, IntPtr prcView, out IntPtr phWnd)
            {
                phWnd = IntPtr.Zero;
                return E_NOTIMPL;
            }

            public int DestroyViewWindow() => E_NOTIMPL;

            public int GetCurrentInfo(IntPtr pfs) => E_NOTIMPL;

            public int AddPropertySheetPages(uint dwReserved, IntPtr pfn, IntPtr lparam) => E_NOTIMPL;

            public int SaveViewState() => E_NOTIMPL;

            public int GetItemObject(uint uItem, ref Guid riid, out IntPtr ppv)
            {
                ppv = IntPtr.Zero;
                return E_NOTIMPL;
            }
        }

        /// <summary>IShellWindows, declared up to OnNavigate (the later slots are not called).</summary>
        [ComImport, Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        public interface IShellWindows
        {
            /// <summary>
            /// Slots follow declaration order after the IDispatch ones. Count, Item and _NewEnum
            /// must stay in front of Register even though they are unused.
            /// </summary>
            int Count { get; }

            [return: MarshalAs(UnmanagedType.IDispatch)]
            object Item([MarshalAs(UnmanagedType.Struct)] object index);

            [return: MarshalAs(UnmanagedType.IUnknown)]
            object _NewEnum();

            void Register([MarshalAs(UnmanagedType.IDispatch)] object pid, int hwnd, int swClass, out int plCookie);

            void RegisterPending(int lThreadId, [MarshalAs(UnmanagedType.Struct)] ref object pvarloc, [MarshalAs(UnmanagedType.Struct)] ref object pvarlocRoot, int swClass, out int plCookie);

            void Revoke(int lCookie);

            void OnNavigate(int lCookie, [MarshalAs(UnmanagedType.Struct)] ref object pvarLoc);
        }

        /// <summary>The OLE IServiceProvider.</summary>
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IOleServiceProvider
        {
            /// <summary>
            /// PreserveSig returns the HRESULT as a value, so E_NOINTERFACE reaches the caller
            /// instead of becoming an exception.
            /// </summary>
            [PreserveSig]
            int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject);
        }

        [ComImport, Guid("000214E2-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellBrowser
        {
            /// <summary>
            /// The order must match the vtable: the two window methods come first, then the
            /// browser's own.
            /// </summary>
            [PreserveSig] int GetWindow(out IntPtr phwnd);
            [PreserveSig] int ContextSensitiveHelp(int fEnterMode);
            [PreserveSig] int InsertMenusSB(IntPtr hmenuShared, IntPtr lpMenuWidths);
            [PreserveSig] int SetMenuSB(IntPtr hmenuShared, IntPtr holemenuRes, IntPtr hwndActiveObject);
            [PreserveSig] int RemoveMenusSB(IntPtr hmenuShared);
            [PreserveSig] int SetStatusTextSB(IntPtr pszStatusText);
            [PreserveSig] int EnableModelessSB(int fEnable);
            [PreserveSig] int TranslateAcceleratorSB(IntPtr pmsg, ushort wID);
            [PreserveSig] int BrowseObject(IntPtr pidl, uint wFlags);
            [PreserveSig] int GetViewStateStream(uint grfMode, out IntPtr ppStrm);
            [PreserveSig] int GetControlWindow(uint id, out IntPtr phwnd);
            [PreserveSig] int SendControlMsg(uint id, uint uMsg, IntPtr wParam, IntPtr lParam, out IntPtr pret);
            [PreserveSig] int QueryActiveShellView(out IntPtr ppshv);
            [PreserveSig] int OnViewWindowActive(IntPtr pshv);
            [PreserveSig] int SetToolbarItems(IntPtr lpButtons, uint nButtons, uint uFlags);
        }

        [ComImport, Guid("000214E3-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellView
        {
            /// <summary>
            /// The order must match the vtable; SelectItem is reached only through its position.
            /// </summary>
            [PreserveSig] int GetWindow(out IntPtr phwnd);
            [PreserveSig] int ContextSensitiveHelp(int fEnterMode);
            [PreserveSig] int TranslateAccelerator(IntPtr pmsg);
            [PreserveSig] int EnableModeless(int fEnable);
            [PreserveSig] int UIActivate(uint uState);
            [PreserveSig] int Refresh();
            [PreserveSig] int CreateViewWindow(IntPtr psvPrevious, IntPtr pfs, IntPtr psb, IntPtr prcView, out IntPtr phWnd);
            [PreserveSig] int DestroyViewWindow();
            [PreserveSig] int GetCurrentInfo(IntPtr pfs);
            [PreserveSig] int AddPropertySheetPages(uint dwReserved, IntPtr pfn, IntPtr lparam);
            [PreserveSig] int SaveViewState();
            [PreserveSig] int SelectItem(IntPtr pidlItem, uint uFlags);
            [PreserveSig] int GetItemObject(uint uItem, ref Guid riid, out IntPtr ppv);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ILCreateFromPathW")]
        private static extern IntPtr ILCreateFromPath(string pszPath);

        [DllImport("shell32.dll")]
        private static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);

        [DllImport("shell32.dll")]
        private static extern uint ILGetSize(IntPtr pidl);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SHGetPathFromIDListEx(IntPtr pidl, StringBuilder pszPath, int cchPath, int uOpts);
    }
}
