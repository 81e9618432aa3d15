using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Melratra
{
    internal static class KeyEventUtility
    {
        /// <summary>
        /// The character a key types on the current keyboard layout with no modifier held, for
        /// showing shortcuts as the user's keyboard labels them. ' ' when the key types none.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            uint scanCode = MapVirtualKey((uint)virtualKey, MAPVK_VK_TO_VSC);
            var sb = new StringBuilder(4);
            // Flag 4 leaves the keyboard state alone, so a dead key is not left pending.
            int result = ToUnicode((uint)virtualKey, scanCode, new byte[256], sb, sb.Capacity, 4);
            return result >= 1 ? sb[0] : ' ';
        }

        private const uint MAPVK_VK_TO_VSC = 0;

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        [DllImport("user32.dll")]
        private static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
            [Out, MarshalAs(UnmanagedType.LPWStr, SizeParamIndex = 4)] StringBuilder pwszBuff, int cchBuff, uint wFlags);
    }
}
