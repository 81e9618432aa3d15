// Stands in for Jam.Shell.ShellFilePreview (Jam shell components): a Windows Forms control that
// shows a file through the preview handler (IPreviewHandler) registered for its extension, as the
// Explorer preview pane does.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell.Interop;
using Vanara.PInvoke;

namespace Jam.Shell
{
    public class ShellFilePreview : Control
    {
        private const string PreviewHandlerKey = "{8895b1c6-b41f-4c1c-a562-0d564250836f}";
        private const uint ASSOCF_INIT_DEFAULTTOSTAR = 0x4, ASSOCSTR_SHELLEXTENSION = 16;
        private const uint CLSCTX_INPROC_SERVER = 0x1, CLSCTX_LOCAL_SERVER = 0x4;
        private const uint STGM_READ = 0x0, STGM_SHARE_DENY_NONE = 0x40;

        private string path = string.Empty;
        private IPreviewHandler handler;
        private IStream stream;

        /// <summary>
        /// Raised when a file's preview is shown.
        /// </summary>
        public event EventHandler<LoadPreviewEventArgs> LoadPreview;

        /// <summary>
        /// The file shown; setting it loads the file's preview, an empty path shows nothing.
        /// </summary>
        public string Path
        {
            get => path;
            set
            {
                Unload();
                path = value ?? string.Empty;
                if (IsHandleCreated)
                    Load();
            }
        }

        /// <summary>
        /// Closes the preview and shows nothing.
        /// </summary>
        public void Clear()
        {
            Unload();
            path = string.Empty;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (handler == null)
                Load();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (handler != null)
            {
                RECT bounds = PreviewBounds();
                handler.SetRect(ref bounds);
            }
        }

        protected override void Dispose(bool disposing)
        {
            Unload();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Finds, starts and shows the file's preview handler; a file without one, or a handler
        /// that fails, shows nothing.
        /// </summary>
        private void Load()
        {
            if (path.Length == 0)
                return;
            object instance = null;
            try
            {
                var clsidText = new StringBuilder(64);
                uint length = (uint)clsidText.Capacity;
                if (AssocQueryString(ASSOCF_INIT_DEFAULTTOSTAR, ASSOCSTR_SHELLEXTENSION, System.IO.Path.GetExtension(path), PreviewHandlerKey, clsidText, ref length) != 0)
                    return;

                // Out of process first (in the shell's preview host), as Explorer runs them.
                Guid clsid = new Guid(clsidText.ToString());
                Guid iid = typeof(IPreviewHandler).GUID;
                if (CoCreateInstance(ref clsid, IntPtr.Zero, CLSCTX_LOCAL_SERVER, ref iid, out instance) < 0)
                    Marshal.ThrowExceptionForHR(CoCreateInstance(ref clsid, IntPtr.Zero, CLSCTX_INPROC_SERVER, ref iid, out instance));

                if (instance is IInitializeWithFile withFile)
                {
                    withFile.Initialize(path, STGM_READ);
                }
                else if (instance is IInitializeWithItem withItem)
                {
                    Shell32.IShellItem2 item = PropertySystemNative.CreateItem(path);
                    withItem.Initialize(item, STGM_READ);
                    PropertySystemNative.Release(item);
                }
                else if (instance is IInitializeWithStream withStream)
                {
                    SHCreateStreamOnFileEx(path, STGM_READ | STGM_SHARE_DENY_NONE, 0, false, IntPtr.Zero, out stream);
                    withStream.Initialize(stream, STGM_READ);
                }
                else
                {
                    PropertySystemNative.Release(instance);
                    return;
                }

                handler = (IPreviewHandler)instance;
                RECT bounds = PreviewBounds();
                handler.SetWindow(Handle, ref bounds);
                if (handler is IPreviewHandlerVisuals visuals)
                    visuals.SetBackgroundColor((uint)(BackColor.R | (BackColor.G << 8) | (BackColor.B << 16)));
                handler.DoPreview();
            }
            catch (Exception)
            {
                if (handler == null)
                    PropertySystemNative.Release(instance);
                Unload();
                return;
            }
            LoadPreview?.Invoke(this, new LoadPreviewEventArgs());
        }

        private void Unload()
        {
            if (handler != null)
            {
                try
                {
                    handler.Unload();
                }
                catch (COMException)
                {
                }
                PropertySystemNative.Release(handler);
                handler = null;
            }
            PropertySystemNative.Release(stream);
            stream = null;
        }

        private RECT PreviewBounds()
        {
            return new RECT(0, 0, ClientSize.Width, ClientSize.Height);
        }

        [ComImport, Guid("8895b1c6-b41f-4c1c-a562-0d564250836f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPreviewHandler
        {
            void SetWindow(IntPtr hwnd, ref RECT prc);
            void SetRect(ref RECT prc);
            void DoPreview();
            void Unload();
        }

        [ComImport, Guid("196bf9a5-b346-4ef0-aa1e-5dcdb76768b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPreviewHandlerVisuals
        {
            void SetBackgroundColor(uint color);
        }

        [ComImport, Guid("b7d14566-0509-4cce-a71f-0a554233bd9b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IInitializeWithFile
        {
            void Initialize([MarshalAs(UnmanagedType.LPWStr)] string pszFilePath, uint grfMode);
        }

        [ComImport, Guid("7f73be3f-fb79-493c-a6c7-7ee14e245841"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IInitializeWithItem
        {
            void Initialize(Shell32.IShellItem psi, uint grfMode);
        }

        [ComImport, Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IInitializeWithStream
        {
            void Initialize(IStream pstm, uint grfMode);
        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int AssocQueryString(uint flags, uint str, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut);

        [DllImport("ole32.dll")]
        private static extern int CoCreateInstance([In] ref Guid rclsid, IntPtr pUnkOuter, uint dwClsContext, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateStreamOnFileEx(string pszFile, uint grfMode, uint dwAttributes, [MarshalAs(UnmanagedType.Bool)] bool fCreate, IntPtr pstmTemplate, out IStream ppstm);
    }

    public class LoadPreviewEventArgs : EventArgs
    {
    }
}
