/*
 * Corrects a saved window placement for a monitor whose effective DPI differs from the primary
 * monitor's. GetFixedWindowPlacement finds the screen under the placement's normal rectangle and
 * asks GetScaleMultiplierBetweenThisAndPrimary for a factor. It then rescales the rectangle's
 * width and height and leaves its top-left corner where it was.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Vanara.PInvoke;
using static Melratra.HelperWindow;

namespace Melratra
{
    internal class ScreenHelper
    {
        private const Int32 MONITOR_DEFAULTTONULL = 0x00000000;
        private const Int32 MONITOR_DEFAULTTOPRIMARY = 0x00000001;
        private const Int32 MONITOR_DEFAULTTONEAREST = 0x00000002;

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, UInt32 dwFlags);

        /// <summary>
        /// Returns the primary screen's effective X DPI divided by this screen's. It returns 1.0
        /// when this screen is the primary one or when Screen.AllScreens contains no primary
        /// screen.
        /// </summary>
        [SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors")]
        internal static double GetScaleMultiplierBetweenThisAndPrimary(Screen thisscreen)
        {

            if (thisscreen.Primary)
            {
                return 1.0;
            }

            GetDpi(thisscreen, DpiType.Effective, out uint dpiXThis, out uint dpiYThis);

            double multiplier = 1.0;

            Screen[] screens = Screen.AllScreens;

            foreach (var screen in screens)
            {
                if (screen.Primary == true)
                {
                    GetDpi(screen, DpiType.Effective, out uint dpiXPrimary, out uint dpiYPrimary);
                    // Only the X DPI is compared. Example: primary at 192 and this screen at 96
                    // gives 192 / 96 = 2.0.
                    double primaryMultipler = ((double)dpiXPrimary / (double)dpiXThis);
                    return primaryMultipler;
                }
            }

            return 1.0;
        }

        internal static Vanara.PInvoke.User32.WINDOWPLACEMENT GetFixedWindowPlacement(Vanara.PInvoke.User32.WINDOWPLACEMENT winplacement)
        {
            try
            {
                var rect = winplacement.rcNormalPosition;

                double width = rect.right - rect.left;
                double height = rect.bottom - rect.top;

                var screen = Screen.FromRectangle(new System.Drawing.Rectangle(rect.left, rect.top, (int)width, (int)height));

                double scale = 1.0;

                // only DPI adjust on Windows versions newer than 6.x
                if (Environment.OSVersion.Version.Major > 6)
                {
                    // On major version 6 or lower the scale stays 1.0, so the placement keeps its
                    // size.
                    scale = GetScaleMultiplierBetweenThisAndPrimary(screen);
                }

                // Example: a 600 by 400 rectangle with scale 2.0 becomes 1200 by 800. Only right
                // and bottom move, and the int casts truncate any fraction.
                int transposedX = (int)((width) * scale);
                int transposedY = (int)((height) * scale);

                rect.right = rect.left + transposedX;
                rect.bottom = rect.top + transposedY;

                var newWinPlacement = winplacement;
                newWinPlacement.rcNormalPosition = rect;
                return newWinPlacement;
            }
            catch (Exception ex)
            {
                // On any exception the original placement is returned unscaled after the exception
                // is sent to telemetry.
                Telemetry.TrackException(ex);
                return winplacement;
            }
        }
    }
}
