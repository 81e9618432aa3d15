/*
 * Matches a WPF window's DWM attributes to the ModernWpf application theme: the dark-mode flag,
 * the system backdrop (or an older attribute on earlier builds), and a grey caption color when the
 * registry helper reports accent color on title bars. UpdateStyleAttributes reads the current
 * theme and runs EnableMica inside a try/catch that logs failures. SetWindowLightOrDark repeats
 * only the dark-mode and caption steps and leaves the backdrop alone. ShouldApplyMica combines the
 * OS version with the UseAcrylic setting. Both entry points read ThemeManager.Current at call
 * time, so a theme change is reflected only when one of them is called again.
 */
using ModernWpf;
using Serilog;
using Melratra.Properties;
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace Melratra.Helpers
{
    internal class MicaHelper
    {
        #region DWM helpers
        [Flags]
        private enum DwmWindowAttribute : uint
        {
            DWMWA_USE_IMMERSIVE_DARK_MODE = 20,
            DWMWA_CAPTION_COLOR = 35,
            DWMWA_SYSTEMBACKDROP_TYPE = 38,
            DWMWA_MICA_EFFECT = 0x405 //Undocumented
        }

        /// <summary>
        /// Returns the HRESULT as an int; callers through SetWindowAttribute do not inspect it.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, DwmWindowAttribute dwAttribute, ref int pvAttribute, int cbAttribute);

        /// <summary>
        /// With PreserveSig false, a failing HRESULT is raised as an exception instead of being
        /// returned; SetCaptionColor uses this overload.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute", PreserveSig = false)]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, uint dwAttribute, [In] ref uint pvAttribute, uint cbAttribute);

        /// <summary>
        /// Applies WinUI attribute on window
        /// </summary>
        /// <param name="hwnd">Target window to apply WinUI attribute upon</param>
        /// <param name="attribute">The attribute to apply</param>
        /// <param name="parameter">Attribute's parameter</param>
        /// <returns>HRESULT</returns>
        private static int SetWindowAttribute(IntPtr hwnd, DwmWindowAttribute attribute, int parameter)
        {
            // The int is passed by reference with a size of 4 bytes, which is how DWM reads a BOOL
            // or DWORD attribute value.
            return DwmSetWindowAttribute(hwnd, attribute, ref parameter, (int)Marshal.SizeOf<int>());
        }
        #endregion

        /// <summary>
        /// Enables Mica backdrop for the window
        /// </summary>
        /// <param name="winhandle">Window handle</param>
        /// <param name="darkThemeEnabled">True if dark theme preferred</param>
        private static void EnableMica(IntPtr winhandle, bool darkThemeEnabled)
        {
            // The dark-mode attribute is written as 1 or 0 in both branches, so switching back to
            // light clears an earlier dark setting.
            const int isEnabled = 1;
            const int isDisabled = 0;
            if (darkThemeEnabled)
                SetWindowAttribute(winhandle, DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE, isEnabled);
            else
                SetWindowAttribute(winhandle, DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE, isDisabled);

            System.Version version = Environment.OSVersion.Version;

            // For Windows 11 build 22523 and higher, we'll use the new DWMWA_SYSTEMBACKDROP_TYPE
            if (version.Major >= 10 && version.Build >= 22523)
            {
                // Value 2 is the same as BackdropType.Mica below.
                SetWindowAttribute(winhandle, DwmWindowAttribute.DWMWA_SYSTEMBACKDROP_TYPE, 2);

                if (HelperRegistry.IsAccentColorAppliedToTitleBarsAndWindows())
                {
                    SetCaptionColor(winhandle, darkThemeEnabled);
                }
            }
            // For Windows 11 builds prior to 22523, we'll use the old undocumented attribute
            else
            {
                // No lower build bound is checked here; the 22000 check lives in ShouldApplyMica
                // and SetCaptionColor.
                SetWindowAttribute(winhandle, DwmWindowAttribute.DWMWA_MICA_EFFECT, isEnabled);
            }
        }

        /// <summary>
        /// Updates all DWM attributes to update Mica for the selected window
        /// </summary>
        public static void UpdateStyleAttributes(IntPtr winhandle)
        {
            bool darkThemeEnabled = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Dark;
            try
            {
                EnableMica(winhandle, darkThemeEnabled);
            }
            catch (Exception ex)
            {
                // Exceptions, including one raised by the throwing DwmSetWindowAttribute overload
                // inside SetCaptionColor, are logged and not rethrown, so a failure leaves the
                // window's remaining attributes as they were.
                Log.Error($"Couldn't enable Mica theme for this window {winhandle}. Windows error: " + ex.Message);
            }
        }

        public static bool ShouldApplyMica()
        {
            Version version = Environment.OSVersion.Version;
            // Major must equal 10 exactly. For example, build 22621 with UseAcrylic true gives
            // true, and build 19045 gives false whatever the setting.
            return version.Major == 10 && version.Build >= 22000 && Settings.Default.UseAcrylic;
        }
        /// <summary>
        /// Does the same dark-mode and caption steps as EnableMica without touching the backdrop.
        /// An exception from SetCaptionColor is not caught here and reaches the caller.
        /// </summary>
        internal static void SetWindowLightOrDark(IntPtr winhandle)
        {
            const int isEnabled = 1;
            const int isDisabled = 0;

            bool darkThemeEnabled = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Dark;

            if(darkThemeEnabled)
                SetWindowAttribute(winhandle, DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE, isEnabled);
            else
                SetWindowAttribute(winhandle, DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE, isDisabled);

            if (HelperRegistry.IsAccentColorAppliedToTitleBarsAndWindows())
            {
                SetCaptionColor(winhandle, darkThemeEnabled);
            }
        }

        #region Accent Color

        /// <summary>
        /// Raw attribute id for the uint overload, the same value as
        /// DwmWindowAttribute.DWMWA_CAPTION_COLOR.
        /// </summary>
        private const uint DWMWA_CAPTION_COLOR = 35;

        /// <summary>
        /// The four public bytes overlay Value in the order R, G, B, A. The constructor zeroes
        /// Value first so every field is assigned before the bytes overwrite it.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 4)]
        public struct COLORREF
        {
            private const uint CLR_NONE = 0xFFFFFFFF;
            private const uint CLR_DEFAULT = 0xFF000000;

            [FieldOffset(0)]
            private UInt32 Value;

            [FieldOffset(0)]
            public byte R;

            [FieldOffset(1)]
            public byte G;

            [FieldOffset(2)]
            public byte B;

            [FieldOffset(3)]
            public byte A;

            public COLORREF(byte a, byte r, byte g, byte b)
            {
                this.Value = 0;
                this.A = a;
                this.R = r;
                this.G = g;
                this.B = b;
            }
        }

        /// <summary>
        /// Returns early below build 22000. Otherwise it writes a grey of equal channels, 243 for
        /// light or 32 for dark, as a 0x00BBGGRR value.
        /// </summary>
        public static void SetCaptionColor(IntPtr hWnd, bool isDark)
        {
            if (Environment.OSVersion.Version.Build < 22000)
                return;

            UInt32 captionColor = 0xFFFFFF;

            Color captionColorMedia = new Color();

            byte componentColor = 0xF3; // 243
            if (isDark)
                componentColor = 0x20; // 32

            captionColorMedia.R = componentColor;
            captionColorMedia.G = componentColor;
            captionColorMedia.B = componentColor;

            #region Color conversion

            // R goes in the low byte, G is shifted by 8 and B by 16. For dark, this gives 0x20 |
            // 0x2000 | 0x200000 = 0x202020.
            captionColor = 0xFFFFFF & ((UInt32)captionColorMedia.R);
            captionColor |= 0xFFFFFF & ((UInt32)captionColorMedia.G) << 8;
            captionColor |= 0xFFFFFF & ((UInt32)captionColorMedia.B) << 16;

            #endregion

            // The size is 4 bytes.
            int hr = DwmSetWindowAttribute(hWnd, DWMWA_CAPTION_COLOR, ref captionColor, (uint)Marshal.SizeOf<uint>(captionColor));
        }

        #endregion

        /// <summary>
        /// Member values follow the numbering used for DWMWA_SYSTEMBACKDROP_TYPE; Mica = 2 is the
        /// value EnableMica writes.
        /// </summary>
        public enum BackdropType
        {
            /// <summary>
            /// No backdrop.
            /// </summary>
            None = 1,
            /// <summary>
            /// Mica backdrop. 
            /// </summary>
            Mica = 2,
            /// <summary>
            /// Background Acrylic backdrop.
            /// </summary>
            Acrylic = 3,
            /// <summary>
            /// Mica Alt backdrop.
            /// </summary>
            Tabbed = 4
        }
    }
}
