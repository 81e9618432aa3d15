// Stands in for Microsoft.WindowsAPICodePack.Shell.PropertySystem: ShellProperties (an item's
// properties looked up by canonical name), IShellProperty and ShellProperty<T>, whose T follows
// the type the Windows property system declares for the property (VT_I4 gives int?, VT_LPWSTR
// string, vectors arrays).
using System;
using System.Reflection;
using Microsoft.WindowsAPICodePack.Shell.Interop;
using Vanara.PInvoke;

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public interface IShellProperty
    {
        object ValueAsObject { get; }
    }

    public class ShellProperty<T> : IShellProperty
    {
        internal ShellProperty(object value)
        {
            if (value is T typed)
            {
                Value = typed;
            }
            else if (value is IConvertible)
            {
                Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                Value = (T)Convert.ChangeType(value, target);
            }
        }

        public T Value { get; }

        public object ValueAsObject => Value;
    }

    public class ShellProperties
    {
        private const ushort VT_VECTOR = 0x1000;
        private Shell32.IShellItem2 item;
        private PropSys.IPropertyStore store;

        internal ShellProperties(Shell32.IShellItem2 item)
        {
            this.item = item;
        }

        /// <summary>
        /// Reads the property named like "System.Volume.BitLockerProtection"; throws for a name the
        /// property system does not know.
        /// </summary>
        public IShellProperty GetProperty(string canonicalName)
        {
            Ole32.PROPERTYKEY key = PropertySystemNative.KeyFromName(canonicalName);
            Type valueType = ClrType(PropertySystemNative.TypeOf(key));
            store ??= PropertySystemNative.OpenStore(item);
            object value = store.GetValue(key);
            return (IShellProperty)Activator.CreateInstance(typeof(ShellProperty<>).MakeGenericType(valueType),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { value }, null);
        }

        internal void Release()
        {
            PropertySystemNative.Release(store);
            store = null;
            item = null;
        }

        /// <summary>
        /// The .NET type of a VARTYPE: nullable for single values, an array for vectors, object for
        /// the rest.
        /// </summary>
        private static Type ClrType(ushort vt)
        {
            Type element = (vt & ~VT_VECTOR) switch
            {
                2 => typeof(short),
                3 => typeof(int),
                4 => typeof(float),
                5 => typeof(double),
                7 or 64 => typeof(DateTime),
                8 or 31 => typeof(string),
                11 => typeof(bool),
                16 => typeof(sbyte),
                17 => typeof(byte),
                18 => typeof(ushort),
                19 => typeof(uint),
                20 => typeof(long),
                21 => typeof(ulong),
                _ => null,
            };
            if (element == null)
                return typeof(object);
            if ((vt & VT_VECTOR) != 0)
                return element.MakeArrayType();
            return element.IsValueType ? typeof(Nullable<>).MakeGenericType(element) : element;
        }
    }
}
