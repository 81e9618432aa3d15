// Stands in for CallUWP's IInitializeWithWindow, the COM interface by which a desktop program
// gives a Windows Runtime object (here the Store context) its owner window.
using System;
using System.Runtime.InteropServices;

namespace CallUWP
{
    [ComImport]
    [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitializeWithWindow
    {
        void Initialize(IntPtr hwnd);
    }
}
