/*
 * Holds per-layout sizing and preview state for one window layout: path mode, desired column and
 * preview sizes seeded from application settings, and whether the preview starts expanded in
 * vertical or horizontal layout.
 */
using Alphaleonis.Win32.Filesystem;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Security.Cryptography;
using System.Windows.Threading;

namespace Melratra
{
    public class LayoutProperties
    {
        public bool IsPathMode { get; set; } = true;

        public double DesiredColumnsHeight { get; set; } = Melratra.Properties.Settings.Default.ColumnsHeight;
        public double DesiredPreviewHeight { get; set; } = Melratra.Properties.Settings.Default.PreviewHeight;
        public double DesiredPreviewWidth { get; set; } = Melratra.Properties.Settings.Default.PreviewWidth;

        public bool IsPreviewExpandedInVerticalLayout { get; set; } = false;
        public bool IsPreviewExpandedInHorizontalLayout { get; set; } = true;

    }
}
