// Stands in for PropertyStore, ShellItemPropertyStore and PropertyDescription of
// Vanara.Windows.Shell (the Vanara shell library), which no registry here serves. They read a
// shell item's properties through its IPropertyStore and format values through the Windows
// property system (propsys.dll).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using Vanara.PInvoke;
using static Vanara.PInvoke.Ole32;
using static Vanara.PInvoke.PropSys;

namespace Vanara.Windows.Shell
{
    /// <summary>Read access to a property store: keys, values, and values as display text.</summary>
    public abstract class PropertyStore : IEnumerable<KeyValuePair<PROPERTYKEY, object>>, IDisposable
    {
        private IPropertyStore store;

        /// <summary>The property's description, or null when the system has none registered for the key.</summary>
        public static PropertyDescription GetPropertyDescription(PROPERTYKEY key) => PropertyDescription.Create(key);

        /// <summary>Every key the store holds.</summary>
        public IEnumerable<PROPERTYKEY> Keys => Store.EnumKeys();

        /// <summary>The key's value, or null when the store has none.</summary>
        public object this[PROPERTYKEY key] => Store.GetValue(key);

        /// <summary>Opens the underlying store.</summary>
        protected abstract IPropertyStore Open();

        private IPropertyStore Store => store ?? (store = Open());

        /// <summary>The value as the shell would display it, or null when the store has none.</summary>
        public string GetPropertyString(PROPERTYKEY key)
        {
            using (var pv = new PROPVARIANT())
            {
                Store.GetValue(key, pv);
                if (pv.IsEmpty)
                {
                    return null;
                }

                return PropertyDescription.Format(key, pv);
            }
        }

        public bool TryGetValue(PROPERTYKEY key, out object value)
        {
            value = Store.GetValue(key);
            return value != null;
        }

        /// <summary>Gets the value as T; a date is also given as a FILETIME (the program's one use).</summary>
        public bool TryGetValue<T>(PROPERTYKEY key, out T value)
        {
            value = default;
            object o = Store.GetValue(key);
            if (o is T t)
            {
                value = t;
                return true;
            }

            if ((Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)) == typeof(FILETIME) && o is DateTime date)
            {
                long ft = DateTime.SpecifyKind(date, DateTimeKind.Utc).ToFileTimeUtc();
                value = (T)(object)new FILETIME { dwLowDateTime = (int)(ft & 0xFFFFFFFF), dwHighDateTime = (int)(ft >> 32) };
                return true;
            }

            return false;
        }

        public IEnumerator<KeyValuePair<PROPERTYKEY, object>> GetEnumerator()
        {
            foreach (var key in Keys)
            {
                yield return new KeyValuePair<PROPERTYKEY, object>(key, this[key]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Releases the store; it opens again on next use.</summary>
        public void Dispose()
        {
            Close();
        }

        protected void Close()
        {
            if (store != null)
            {
                Marshal.ReleaseComObject(store);
                store = null;
            }
        }
    }

    /// <summary>The property store of a shell item.</summary>
    public class ShellItemPropertyStore : PropertyStore
    {
        private readonly Shell32.IShellItem2 item;
        private bool includeSlow;

        internal ShellItemPropertyStore(Shell32.IShellItem2 item)
        {
            this.item = item;
        }

        /// <summary>Opens slow items (such as offline files) to read their properties too.</summary>
        public bool IncludeSlow
        {
            get => includeSlow;
            set
            {
                if (value != includeSlow)
                {
                    includeSlow = value;
                    Close();
                }
            }
        }

        protected override IPropertyStore Open()
        {
            var flags = includeSlow ? GETPROPERTYSTOREFLAGS.GPS_OPENSLOWITEM : GETPROPERTYSTOREFLAGS.GPS_DEFAULT;
            return item.GetPropertyStore(flags, typeof(IPropertyStore).GUID);
        }
    }

    /// <summary>The system's description of one property, used to format its values.</summary>
    public class PropertyDescription : IDisposable
    {
        private static readonly Guid IID_IPropertyDescription = new Guid("6F79D558-3E96-4549-A1D1-7D75D2288814");
        private const int PDFF_DEFAULT = 0;

        private readonly PROPERTYKEY key;
        private object description;

        private PropertyDescription(PROPERTYKEY key, object description)
        {
            this.key = key;
            this.description = description;
        }

        /// <summary>The description of the key, or null when the system has none registered.</summary>
        public static PropertyDescription Create(PROPERTYKEY key)
        {
            if (PSGetPropertyDescription(in key, IID_IPropertyDescription, out object description).Failed)
            {
                return null;
            }

            return new PropertyDescription(key, description);
        }

        /// <summary>The value as the shell would display it for this property.</summary>
        public string FormatForDisplay(PROPVARIANT value) => Format(key, value);

        public void Dispose()
        {
            if (description != null)
            {
                Marshal.ReleaseComObject(description);
                description = null;
            }
        }

        internal static string Format(PROPERTYKEY key, PROPVARIANT value)
        {
            return PSFormatForDisplayAlloc(in key, value, PDFF_DEFAULT, out string text).Succeeded ? text : null;
        }

        [DllImport("propsys.dll")]
        private static extern HRESULT PSGetPropertyDescription(in PROPERTYKEY propkey, in Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        [DllImport("propsys.dll")]
        private static extern HRESULT PSFormatForDisplayAlloc(in PROPERTYKEY key, [In] PROPVARIANT propvar, int pdff, [MarshalAs(UnmanagedType.LPWStr)] out string ppszDisplay);
    }
}
