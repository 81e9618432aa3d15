// Stands in for the interop layer of Microsoft.WindowsAPICodePack (namespace Shell.Interop): the
// Windows property system (IShellItem2, IPropertyStore, IPropertyDescription, PROPVARIANT) as the
// CodePack and Jam.Shell stand-ins of this project read it. All internal; the program names this
// namespace in its using lines only.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Shell.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct PropertyKey
    {
        public Guid FormatId;
        public int PropertyId;

        public PropertyKey(Guid formatId, int propertyId)
        {
            FormatId = formatId;
            PropertyId = propertyId;
        }
    }

    /// <summary>
    /// PROPVARIANT: the type tag, then the value union (two pointer-sized words).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PropVariant
    {
        public ushort VarType;
        private ushort reserved1;
        private ushort reserved2;
        private ushort reserved3;
        private IntPtr value1;
        private IntPtr value2;
    }

    [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem
    {
        void BindToHandler(IntPtr pbc, [In] ref Guid bhid, [In] ref Guid riid, out IntPtr ppv);
        void GetParent(out IShellItem ppsi);
        void GetDisplayName(uint sigdnName, out IntPtr ppszName);
        void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);
        void Compare(IShellItem psi, uint hint, out int piOrder);
    }

    /// <summary>
    /// IShellItem2; the IShellItem methods come first again, as the vtable has them.
    /// </summary>
    [ComImport, Guid("7e9fb0d3-919f-4307-ab2e-9b1860310c93"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem2
    {
        void BindToHandler(IntPtr pbc, [In] ref Guid bhid, [In] ref Guid riid, out IntPtr ppv);
        void GetParent(out IShellItem ppsi);
        void GetDisplayName(uint sigdnName, out IntPtr ppszName);
        void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);
        void Compare(IShellItem psi, uint hint, out int piOrder);
        void GetPropertyStore(uint flags, [In] ref Guid riid, out IPropertyStore ppv);
    }

    [ComImport, Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyStore
    {
        void GetCount(out uint cProps);
        void GetAt(uint iProp, out PropertyKey pkey);
        void GetValue([In] ref PropertyKey key, out PropVariant pv);
    }

    [ComImport, Guid("6f79d558-3e96-4549-a1d1-7d75d2288814"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyDescription
    {
        void GetPropertyKey(out PropertyKey pkey);
        void GetCanonicalName(out IntPtr ppszName);
        void GetPropertyType(out ushort pvartype);
        void GetDisplayName(out IntPtr ppszName);
    }

    /// <summary>
    /// Reads items and their properties through the Windows property system.
    /// </summary>
    internal static class PropertySystemNative
    {
        // GETPROPERTYSTOREFLAGS.GPS_BESTEFFORT: a read-only store that still answers when the
        // file's property handler fails.
        private const uint GPS_BESTEFFORT = 0x40;
        private const int PDFF_DEFAULT = 0;
        private const ushort VT_EMPTY = 0;

        internal static IShellItem2 CreateItem(string parsingName)
        {
            Guid iid = typeof(IShellItem2).GUID;
            SHCreateItemFromParsingName(parsingName, IntPtr.Zero, ref iid, out IShellItem2 item);
            return item;
        }

        internal static IPropertyStore OpenStore(IShellItem2 item)
        {
            Guid iid = typeof(IPropertyStore).GUID;
            item.GetPropertyStore(GPS_BESTEFFORT, ref iid, out IPropertyStore store);
            return store;
        }

        internal static PropertyKey KeyFromName(string canonicalName)
        {
            PSGetPropertyKeyFromName(canonicalName, out PropertyKey key);
            return key;
        }

        /// <summary>
        /// The VARTYPE the property system declares for the property.
        /// </summary>
        internal static ushort TypeOf(PropertyKey key)
        {
            Guid iid = typeof(IPropertyDescription).GUID;
            PSGetPropertyDescription(ref key, ref iid, out IPropertyDescription description);
            description.GetPropertyType(out ushort vt);
            return vt;
        }

        /// <summary>
        /// The property's localized label, as a column header shows it.
        /// </summary>
        internal static string DisplayNameOf(PropertyKey key)
        {
            Guid iid = typeof(IPropertyDescription).GUID;
            PSGetPropertyDescription(ref key, ref iid, out IPropertyDescription description);
            description.GetDisplayName(out IntPtr name);
            return TakeString(name);
        }

        /// <summary>
        /// The value as a .NET object (null when the item has none).
        /// </summary>
        internal static object GetValue(IPropertyStore store, PropertyKey key)
        {
            store.GetValue(ref key, out PropVariant pv);
            try
            {
                return ToObject(ref pv);
            }
            finally
            {
                PropVariantClear(ref pv);
            }
        }

        /// <summary>
        /// The value formatted as the shell shows it in a column; empty when the item has none.
        /// </summary>
        internal static string GetDisplayText(IPropertyStore store, PropertyKey key)
        {
            store.GetValue(ref key, out PropVariant pv);
            try
            {
                if (pv.VarType == VT_EMPTY)
                    return string.Empty;
                // A key that the property system has no description for is shown as its plain value.
                if (PSFormatForDisplayAlloc(ref key, ref pv, PDFF_DEFAULT, out IntPtr text) >= 0)
                    return TakeString(text);
                return Convert.ToString(ToObject(ref pv)) ?? string.Empty;
            }
            finally
            {
                PropVariantClear(ref pv);
            }
        }

        internal static void Release(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
        }

        private static object ToObject(ref PropVariant pv)
        {
            if (pv.VarType == VT_EMPTY)
                return null;
            PropVariantToVariant(ref pv, out object value);
            return value;
        }

        private static string TakeString(IntPtr text)
        {
            if (text == IntPtr.Zero)
                return string.Empty;
            string result = Marshal.PtrToStringUni(text);
            Marshal.FreeCoTaskMem(text);
            return result;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(string pszPath, IntPtr pbc, [In] ref Guid riid, out IShellItem2 ppv);

        [DllImport("propsys.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void PSGetPropertyKeyFromName(string pszName, out PropertyKey ppropkey);

        [DllImport("propsys.dll", PreserveSig = false)]
        private static extern void PSGetPropertyDescription([In] ref PropertyKey propkey, [In] ref Guid riid, out IPropertyDescription ppv);

        [DllImport("propsys.dll")]
        private static extern int PSFormatForDisplayAlloc([In] ref PropertyKey key, [In] ref PropVariant propvar, int pdff, out IntPtr ppszDisplay);

        [DllImport("propsys.dll", PreserveSig = false)]
        private static extern void PropVariantToVariant([In] ref PropVariant pPropVar, [MarshalAs(UnmanagedType.Struct)] out object pVar);

        [DllImport("ole32.dll")]
        private static extern int PropVariantClear(ref PropVariant pvar);
    }
}
