// Stands in for Vanara.PInvoke.Shell32 (the Shell32.dll part of the Vanara library), which no
// registry here serves: the shell item, folder, view and context-menu COM interfaces, ShellExecuteEx
// and the known-folder lookups the program uses. Each member calls shell32.dll or the shell's COM
// objects.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Vanara.PInvoke
{
    public static partial class Shell32
    {
        private const string Lib = "shell32.dll";

        /// <summary>Known folders, each standing for its FOLDERID GUID.</summary>
        public enum KNOWNFOLDERID
        {
            FOLDERID_NetworkFolder,
            FOLDERID_RecycleBinFolder,
        }

        /// <summary>IContextMenu::QueryContextMenu flags.</summary>
        [Flags]
        public enum CMF : uint
        {
            CMF_NORMAL = 0x00000000,
            CMF_EXTENDEDVERBS = 0x00000100,
            CMF_SYNCCASCADEMENU = 0x00001000,
        }

        /// <summary>CMINVOKECOMMANDINFOEX.fMask.</summary>
        [Flags]
        public enum CMIC : uint
        {
            CMIC_MASK_ASYNCOK = 0x00100000,
            CMIC_MASK_SHIFT_DOWN = 0x10000000,
            CMIC_MASK_CONTROL_DOWN = 0x40000000,
        }

        /// <summary>IContextMenu::GetCommandString uType.</summary>
        public enum GCS : uint
        {
            GCS_VERBW = 0x00000004,
        }

        /// <summary>IShellView::GetItemObject uItem.</summary>
        public enum SVGIO : uint
        {
            SVGIO_BACKGROUND = 0x00000000,
        }

        /// <summary>SHELLEXECUTEINFO.fMask.</summary>
        [Flags]
        public enum ShellExecuteMaskFlags : uint
        {
            SEE_MASK_INVOKEIDLIST = 0x0000000C,
        }

        /// <summary>IShellItem::GetDisplayName forms.</summary>
        public enum SIGDN : uint
        {
            SIGDN_NORMALDISPLAY = 0x00000000,
            SIGDN_FILESYSPATH = 0x80058000,
        }

        /// <summary>IShellItem::GetAttributes bits.</summary>
        [Flags]
        public enum SFGAO : uint
        {
            SFGAO_FOLDER = 0x20000000,
        }

        /// <summary>The extended CMINVOKECOMMANDINFO that IContextMenu::InvokeCommand takes.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CMINVOKECOMMANDINFOEX
        {
            public uint cbSize;
            public CMIC fMask;
            public HWND hwnd;
            public SafeResourceId lpVerb;
            [MarshalAs(UnmanagedType.LPStr)] public string lpParameters;
            [MarshalAs(UnmanagedType.LPStr)] public string lpDirectory;
            public ShowWindowCommand nShow;
            public uint dwHotKey;
            public IntPtr hIcon;
            [MarshalAs(UnmanagedType.LPStr)] public string lpTitle;
            public IntPtr lpVerbW;
            [MarshalAs(UnmanagedType.LPWStr)] public string lpParametersW;
            [MarshalAs(UnmanagedType.LPWStr)] public string lpDirectoryW;
            [MarshalAs(UnmanagedType.LPWStr)] public string lpTitleW;
            public POINT ptInvoke;
        }

        /// <summary>The Unicode SHELLEXECUTEINFO.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public ShellExecuteMaskFlags fMask;
            public HWND hwnd;
            public string lpVerb;
            public string lpFile;
            public string lpParameters;
            public string lpDirectory;
            public ShowWindowCommand nShellExecuteShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [ComImport, Guid("000214e4-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IContextMenu
        {
            /// <summary>Returns the count of added commands in the HRESULT's code.</summary>
            [PreserveSig]
            int QueryContextMenu(HMENU hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, CMF uFlags);

            void InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);

            void GetCommandString(IntPtr idCmd, GCS uType, IntPtr pReserved, IntPtr pszName, uint cchMax);
        }

        [ComImport, Guid("000214f4-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IContextMenu2 : IContextMenu
        {
            [PreserveSig]
            new int QueryContextMenu(HMENU hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, CMF uFlags);

            new void InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);

            new void GetCommandString(IntPtr idCmd, GCS uType, IntPtr pReserved, IntPtr pszName, uint cchMax);

            void HandleMenuMsg(uint uMsg, IntPtr wParam, IntPtr lParam);
        }

        /// <summary>
        /// Declares four of the five methods of the Windows IShellItem. Compare, which comes last
        /// in its vtable, is left out here, unlike Vanara's IShellItem, which declares it.
        /// </summary>
        [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellItem
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object BindToHandler(IBindCtx pbc, in Guid bhid, in Guid riid);

            IShellItem GetParent();

            [PreserveSig]
            int GetDisplayName(SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

            SFGAO GetAttributes(SFGAO sfgaoMask);
        }

        /// <summary>IShellItem2, declared up to the property-store methods the program calls.</summary>
        [ComImport, Guid("7e9fb0d3-919f-4307-ab2e-9b1860310c93"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellItem2 : IShellItem
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            new object BindToHandler(IBindCtx pbc, in Guid bhid, in Guid riid);

            new IShellItem GetParent();

            [PreserveSig]
            new int GetDisplayName(SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

            new SFGAO GetAttributes(SFGAO sfgaoMask);

            int Compare(IShellItem psi, uint hint);

            PropSys.IPropertyStore GetPropertyStore(PropSys.GETPROPERTYSTOREFLAGS flags, in Guid riid);

            PropSys.IPropertyStore GetPropertyStoreWithCreateObject(PropSys.GETPROPERTYSTOREFLAGS flags, [MarshalAs(UnmanagedType.IUnknown)] object punkCreateObject, in Guid riid);

            PropSys.IPropertyStore GetPropertyStoreForKeys([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Ole32.PROPERTYKEY[] rgKeys, uint cKeys, PropSys.GETPROPERTYSTOREFLAGS flags, in Guid riid);
        }

        /// <summary>
        /// Declares only Next, the first of the four methods of the Windows interface, so Skip,
        /// Reset and Clone are absent, unlike in Vanara. Here rgelt takes a single item where
        /// Windows takes an array, so a celt of 1 is the only count that fits.
        /// </summary>
        [ComImport, Guid("70629033-e363-4a28-a567-0db78006e6d7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IEnumShellItems
        {
            [PreserveSig]
            int Next(uint celt, out IShellItem rgelt, out uint pceltFetched);
        }

        /// <summary>IShellFolder, declared up to GetUIObjectOf (the Jam stand-in's call); the slots not called take plain pointers.</summary>
        [ComImport, Guid("000214e6-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellFolder
        {
            void ParseDisplayName(IntPtr hwnd, IntPtr pbc, IntPtr pszDisplayName, IntPtr pchEaten, IntPtr ppidl, IntPtr pdwAttributes);

            void EnumObjects(IntPtr hwnd, uint grfFlags, IntPtr ppenumIDList);

            void BindToObject(IntPtr pidl, IntPtr pbc, IntPtr riid, IntPtr ppv);

            void BindToStorage(IntPtr pidl, IntPtr pbc, IntPtr riid, IntPtr ppv);

            [PreserveSig]
            int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateViewObject(HWND hwndOwner, in Guid riid);

            void GetAttributesOf(uint cidl, IntPtr apidl, IntPtr rgfInOut);

            [return: MarshalAs(UnmanagedType.Interface)]
            object GetUIObjectOf(HWND hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl, in Guid riid, IntPtr rgfReserved);
        }

        [ComImport, Guid("000214e3-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellView
        {
            HWND GetWindow();

            void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);

            [PreserveSig]
            int TranslateAccelerator(IntPtr pmsg);

            void EnableModeless([MarshalAs(UnmanagedType.Bool)] bool fEnable);

            void UIActivate(uint uState);

            void Refresh();

            HWND CreateViewWindow(IShellView psvPrevious, IntPtr pfs, IntPtr psb, IntPtr prcView);

            void DestroyViewWindow();

            void GetCurrentInfo(IntPtr pfs);

            void AddPropertySheetPages(uint dwReserved, IntPtr pfn, IntPtr lparam);

            void SaveViewState();

            void SelectItem(IntPtr pidlItem, uint uFlags);

            [return: MarshalAs(UnmanagedType.Interface)]
            object GetItemObject(SVGIO uItem, in Guid riid);
        }

        [DllImport(Lib, EntryPoint = "ShellExecuteExW", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        [DllImport(Lib)]
        public static extern HRESULT SHCreateItemFromParsingName([MarshalAs(UnmanagedType.LPWStr)] string pszPath, IBindCtx pbc, in Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        [DllImport(Lib, PreserveSig = false)]
        internal static extern IShellItem SHGetKnownFolderItem(in Guid rfid, uint flags, IntPtr hToken, in Guid riid);

        /// <summary>
        /// Maps the two enum members declared here to their FOLDERID GUIDs and throws for any other
        /// value, whereas Vanara's KNOWNFOLDERID lists many more known folders.
        /// </summary>
        internal static Guid KnownFolderGuid(KNOWNFOLDERID id)
        {
            switch (id)
            {
                case KNOWNFOLDERID.FOLDERID_NetworkFolder:
                    return new Guid("D20BEEC4-5CA8-4905-AE3B-BF251EA09B53");
                case KNOWNFOLDERID.FOLDERID_RecycleBinFolder:
                    return new Guid("B7534046-3ECB-4C18-BE4E-64CD4CB7D6AC");
                default:
                    throw new ArgumentOutOfRangeException(nameof(id));
            }
        }
    }
}
