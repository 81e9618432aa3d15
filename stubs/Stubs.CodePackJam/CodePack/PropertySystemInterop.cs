// Stands in for the interop layer of Microsoft.WindowsAPICodePack (namespace Shell.Interop): the
// Windows property system as the CodePack and Jam.Shell stand-ins of this project read it, through
// the shell item, property store and PROPVARIANT declarations of the Vanara stand-in (Stubs.Shell).
// All internal; the program names this namespace in its using lines only.
using System;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using Vanara.Windows.Shell;

namespace Microsoft.WindowsAPICodePack.Shell.Interop
{
    [ComImport, Guid("6f79d558-3e96-4549-a1d1-7d75d2288814"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyDescription
    {
        void GetPropertyKey(out Ole32.PROPERTYKEY pkey);
        void GetCanonicalName(out IntPtr ppszName);
        void GetPropertyType(out ushort pvartype);
        void GetDisplayName(out IntPtr ppszName);
    }

    /// <summary>
    /// Reads items and their properties through the Windows property system.
    /// </summary>
    internal static class PropertySystemNative
    {
        internal static Shell32.IShellItem2 CreateItem(string parsingName)
        {
            return (Shell32.IShellItem2)ShellItem.Create(parsingName);
        }

        /// <summary>
        /// A read-only store that still answers when the file's property handler fails.
        /// </summary>
        internal static PropSys.IPropertyStore OpenStore(Shell32.IShellItem2 item)
        {
            return item.GetPropertyStore(PropSys.GETPROPERTYSTOREFLAGS.GPS_BESTEFFORT, typeof(PropSys.IPropertyStore).GUID);
        }

        internal static Ole32.PROPERTYKEY KeyFromName(string canonicalName)
        {
            PSGetPropertyKeyFromName(canonicalName, out Ole32.PROPERTYKEY key);
            return key;
        }

        /// <summary>
        /// The VARTYPE the property system declares for the property.
        /// </summary>
        internal static ushort TypeOf(Ole32.PROPERTYKEY key)
        {
            PSGetPropertyDescription(key, typeof(IPropertyDescription).GUID, out IPropertyDescription description);
            description.GetPropertyType(out ushort vt);
            return vt;
        }

        /// <summary>
        /// The property's localized label, as a column header shows it.
        /// </summary>
        internal static string DisplayNameOf(Ole32.PROPERTYKEY key)
        {
            PSGetPropertyDescription(key, typeof(IPropertyDescription).GUID, out IPropertyDescription description);
            description.GetDisplayName(out IntPtr name);
            if (name == IntPtr.Zero)
                return string.Empty;
            string result = Marshal.PtrToStringUni(name);
            Marshal.FreeCoTaskMem(name);
            return result;
        }

        /// <summary>
        /// The value formatted as the shell shows it in a column; empty when the item has none.
        /// </summary>
        internal static string GetDisplayText(PropSys.IPropertyStore store, Ole32.PROPERTYKEY key)
        {
            using (var pv = new Ole32.PROPVARIANT())
            {
                store.GetValue(key, pv);
                if (pv.IsEmpty)
                    return string.Empty;
                // A key that the property system has no description for is shown as its plain value.
                return PropertyDescription.Format(key, pv) ?? Convert.ToString(pv.Value) ?? string.Empty;
            }
        }

        internal static void Release(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
        }

        [DllImport("propsys.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void PSGetPropertyKeyFromName(string pszName, out Ole32.PROPERTYKEY ppropkey);

        [DllImport("propsys.dll", PreserveSig = false)]
        private static extern void PSGetPropertyDescription(in Ole32.PROPERTYKEY propkey, in Guid riid, out IPropertyDescription ppv);
    }
}
