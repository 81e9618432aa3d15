/*
 * Drives an external preview window found by its window class: it locates the top-level window
 * with FindWindowEx and sends it WM_COPYDATA messages whose dwData carries a command code, to show
 * a path, ask whether the window is visible, or hide it. Every public entry point repeats the
 * window lookup, so no handle is kept between calls, and each returns false or does nothing when
 * no such window exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Melratra
{
    class SeerAdapter
    {
        [DllImport("User32", EntryPoint = "SendMessage")]
        static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SendMessageTimeout(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam, int fuFlags, int uTimeout, ref IntPtr lpdwResult);
    
        /// <summary>
        /// Mirrors the Win32 COPYDATASTRUCT, so field order matters because the layout is
        /// sequential; lpData is marshalled as a BSTR rather than as a raw buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.BStr)] public string lpData;
        }

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

        /// <summary>
        /// Milliseconds SendMessageTimeout waits for the target to reply before giving up.
        /// </summary>
        const int TIMEOUT = 3500;
        const int WM_COPYDATA = 0x4A;
        const int SEER_INVOKE_W32 = 5000;
        const int SEER_IS_VISIBLE = 5004;
        const int SEER_HIDE = 5005;
       
        public static bool ShowPreview(string path)
        {
            // A zero parent and a zero childAfter search the top-level windows from the start and
            // return the first one with this class name.
            IntPtr hWnd = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "SeerWindowClass", null);
            if (hWnd == IntPtr.Zero)
                return false;
            try
            {
                SendMessage3(path, hWnd);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e.Message);
                return false;
            }
            return true;
        }

        public static bool IsSeerVisible()
        {
            IntPtr hWnd = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "SeerWindowClass", null);
            if (hWnd == IntPtr.Zero)
                return false;
            try
            {
                COPYDATASTRUCT cd;
                cd.dwData = (IntPtr)SEER_IS_VISIBLE;
                cd.lpData = string.Empty;
                cd.cbData = 0;
                IntPtr result = IntPtr.Zero;
                SendMessageTimeout(hWnd, WM_COPYDATA, 0, ref cd, 2, TIMEOUT, ref result);
                // The result stays zero if the call times out or the window replies zero, so only
                // a positive reply counts as visible.
                return result.ToInt64() > 0;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e.Message);
                return false;
            }
        }

        public static void ClosePreview()
        {
            IntPtr hWnd = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "SeerWindowClass", null);
            if(hWnd == IntPtr.Zero)
                return;
            // Any exception from building or sending the message is discarded, so the caller gets
            // no signal that hiding failed.
            try
            {
                COPYDATASTRUCT cd;
                cd.dwData = (IntPtr)SEER_HIDE;
                cd.lpData = string.Empty;
                cd.cbData = 0;
                IntPtr result = IntPtr.Zero;
                SendMessageTimeout(hWnd, WM_COPYDATA, 0, ref cd, 2, TIMEOUT, ref result);
            }
            catch(Exception)
            {

            }
        }

        public static void SendMessage2(string msg, IntPtr target)
        {
            Encoding unicodeEncoding = Encoding.Unicode;
            byte[] bytes = unicodeEncoding.GetBytes(msg);
            int num = bytes.Length;
            COPYDATASTRUCT cd;
            cd.dwData = (IntPtr)SEER_INVOKE_W32;
            cd.lpData = msg;
            // cbData is the UTF-16 byte count plus one: a four-character path gives 8 bytes and a
            // cbData of 9.
            cd.cbData = (num + 1);
            int num2 = SendMessage(target, WM_COPYDATA, SEER_INVOKE_W32, ref cd);
        }

        /// <summary>
        /// Builds the same payload as SendMessage2 but sends it with SendMessageTimeout, so a
        /// target that stops responding blocks the caller for at most TIMEOUT; ShowPreview uses
        /// this variant.
        /// </summary>
        public static void SendMessage3(string msg, IntPtr target)
        {
           
            
                Encoding unicodeEncoding = Encoding.Unicode;
                byte[] bytes = unicodeEncoding.GetBytes(msg);
                int num = bytes.Length;
                COPYDATASTRUCT cd;
                cd.dwData = (IntPtr)SEER_INVOKE_W32;
                cd.lpData = msg;
                cd.cbData = (num + 1);
                IntPtr lpdwResult = IntPtr.Zero;
                SendMessageTimeout(target, WM_COPYDATA, SEER_INVOKE_W32, ref cd, 2, TIMEOUT, ref lpdwResult);
         
        }

        public static bool IsRunning()
        {
            IntPtr hWnd = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "SeerWindowClass", null);
            if (hWnd == IntPtr.Zero)
                return false;
            return true;
        }
    }
}
