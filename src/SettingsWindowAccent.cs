using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using ModernWpf;

namespace Melratra
{
    public partial class SettingsWindow
    {
        /// <summary>
        /// Takes the Windows accent colour and makes it the program's accent. Windows keeps the
        /// colour in the DWM key AccentColor as 0xAABBGGRR; where that value is missing, the
        /// window glass colour is used.
        /// </summary>
        public static void GetSystemAccentColorAndApply()
        {
            Color color = SystemParameters.WindowGlassColor;
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\DWM"))
                {
                    if (key?.GetValue("AccentColor") is int abgr)
                    {
                        color = Color.FromArgb(255, (byte)abgr, (byte)(abgr >> 8), (byte)(abgr >> 16));
                    }
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }

            ApplyAccentColor(color);
        }

        /// <summary>
        /// Makes the colour the program's accent: ModernWpf's accent, the SystemAccentColor and
        /// AccentBrush resources, and the brushes Themer derives from it.
        /// </summary>
        public static void ApplyAccentColor(Color color)
        {
            ThemeManager.Current.AccentColor = color;
            Application.Current.Resources["SystemAccentColor"] = color;
            Application.Current.Resources["AccentBrush"] = new SolidColorBrush(color);
            Themer.UpdateKeyColor();
        }
    }
}
