// Stands in for Microsoft.WindowsAPICodePack.Shell.ShellObject: a shell item opened by its parsing
// name, whose Properties read the Windows property system (IShellItem2 / IPropertyStore).
using System;
using Microsoft.WindowsAPICodePack.Shell.Interop;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Vanara.PInvoke;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        private Shell32.IShellItem2 item;
        private ShellProperties properties;

        private ShellObject(Shell32.IShellItem2 item)
        {
            this.item = item;
        }

        /// <summary>
        /// Opens a file, folder or drive ("C:") by its parsing name; throws when the shell cannot
        /// parse it.
        /// </summary>
        public static ShellObject FromParsingName(string parsingName)
        {
            return new ShellObject(PropertySystemNative.CreateItem(parsingName));
        }

        public ShellProperties Properties
        {
            get
            {
                if (item == null)
                    throw new ObjectDisposedException(nameof(ShellObject));
                return properties ??= new ShellProperties(item);
            }
        }

        public void Dispose()
        {
            properties?.Release();
            properties = null;
            PropertySystemNative.Release(item);
            item = null;
        }
    }
}
