/*
 * Declares the COM interface IInitializeWithWindow, nested in an otherwise empty class, with one
 * Initialize method that takes a window handle.
 */
using System;

namespace Melratra
{
    //https://learn.microsoft.com/en-us/windows/apps/desktop/modernize/desktop-to-uwp-run-desktop-app-converter
    internal class CallUWP
    {
        public CallUWP()
        {
        }


        /// <summary>
        /// The GUID and the IUnknown-based layout must match the native interface exactly, or
        /// casting a COM object to this interface fails.
        /// </summary>
        [System.Runtime.InteropServices.ComImport]
        [System.Runtime.InteropServices.Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }
    }

}
