using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace Melratra
{
    /// <summary>
    /// A system-wide hotkey: a key with modifiers that calls the handler whenever it is pressed,
    /// whichever program has the focus. It is registered for the creating (UI) thread, whose
    /// message loop receives WM_HOTKEY.
    /// </summary>
    public class HotKey
    {
        private const int WM_HOTKEY = 0x0312;

        private static Dictionary<int, HotKey> _hotKeys;

        public Key Key { get; private set; }
        public KeyModifier KeyModifiers { get; private set; }
        public Action<HotKey> Action { get; private set; }

        /// <summary>The registration id: the virtual key in the low word, the modifiers above.</summary>
        public int Id { get; private set; }

        public HotKey(Key k, KeyModifier keyModifiers, Action<HotKey> action, bool register = true)
        {
            Key = k;
            KeyModifiers = keyModifiers;
            Action = action;
            if (register)
                Register();
        }

        /// <summary>
        /// Registers the hotkey; false when Windows refuses it (another program holds it).
        /// </summary>
        public bool Register()
        {
            int virtualKeyCode = KeyInterop.VirtualKeyFromKey(Key);
            Id = virtualKeyCode + ((int)KeyModifiers * 0x10000);
            bool result = RegisterHotKey(IntPtr.Zero, Id, (uint)KeyModifiers, (uint)virtualKeyCode);

            if (_hotKeys == null)
            {
                _hotKeys = new Dictionary<int, HotKey>();
                ComponentDispatcher.ThreadFilterMessage += ComponentDispatcherThreadFilterMessage;
            }
            _hotKeys[Id] = this;

            if (!result)
                Serilog.Log.Error("Hotkey " + KeyModifiers + "+" + Key + " could not be registered (error " + Marshal.GetLastWin32Error() + ")");
            return result;
        }

        private static void ComponentDispatcherThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            if (handled || msg.message != WM_HOTKEY)
                return;

            if (_hotKeys.TryGetValue((int)msg.wParam, out HotKey hotKey))
            {
                hotKey.Action?.Invoke(hotKey);
                handled = true;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);
    }
}
