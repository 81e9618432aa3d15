// Stands in for Vanara.PInvoke.PropSys (the PropSys.dll part of the Vanara library), which no
// registry here serves: the property store interface and the flags for getting one from a shell
// item, with the two read helpers the program calls on a store.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class PropSys
    {
        /// <summary>IShellItem2::GetPropertyStore flags.</summary>
        [Flags]
        public enum GETPROPERTYSTOREFLAGS : uint
        {
            GPS_DEFAULT = 0x00000000,
            GPS_OPENSLOWITEM = 0x00000010,
            GPS_BESTEFFORT = 0x00000040,
        }

        /// <summary>IPropertyStore, declared up to GetValue (the read-only part the program uses).</summary>
        [ComImport, Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IPropertyStore
        {
            uint GetCount();

            Ole32.PROPERTYKEY GetAt(uint iProp);

            void GetValue(in Ole32.PROPERTYKEY key, [In, Out] Ole32.PROPVARIANT pv);
        }

        /// <summary>Every key the store holds, in the store's order.</summary>
        public static IEnumerable<Ole32.PROPERTYKEY> EnumKeys(this IPropertyStore store)
        {
            uint count = store.GetCount();
            var keys = new List<Ole32.PROPERTYKEY>((int)count);
            for (uint i = 0; i < count; i++)
            {
                keys.Add(store.GetAt(i));
            }

            return keys;
        }

        /// <summary>The key's value as a .NET object, or null when the store has none.</summary>
        public static object GetValue(this IPropertyStore store, Ole32.PROPERTYKEY key)
        {
            using (var pv = new Ole32.PROPVARIANT())
            {
                store.GetValue(key, pv);
                return pv.Value;
            }
        }
    }
}
