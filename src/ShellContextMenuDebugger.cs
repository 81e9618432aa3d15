using Serilog;
using System;
using System.Collections.Generic;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace Melratra
{
    /// <summary>
    /// A breadcrumb file in the settings folder that holds the item whose shell context menu is
    /// being opened. It is written before the menu is built and removed when it is done, so a
    /// file still there at the next start means that the program ended while a menu was open:
    /// most likely a shell extension crashed it.
    /// </summary>
    internal static class ShellContextMenuDebugger
    {
        /// <summary>
        /// Set after a start that found the breadcrumb: the next menu that opens and closes without
        /// a crash is reported, to tell whether the crash comes back.
        /// </summary>
        public static bool reportOnClose = false;

        private static string TempFilePath => Path.Combine(SettingsManager.UserSettingsDir, "ContextMenuOpen.tmp");

        /// <summary>
        /// Notes the item whose menu is about to open. Never throws.
        /// </summary>
        public static void WriteFile(string itemPath)
        {
            try
            {
                File.WriteAllText(TempFilePath, itemPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not write the context menu breadcrumb");
            }
        }

        /// <summary>
        /// Removes the breadcrumb once the menu is done (and on exit). Never throws.
        /// </summary>
        public static void RemoveTempFile()
        {
            try
            {
                string path = TempFilePath;
                if (!File.Exists(path))
                    return;

                if (reportOnClose)
                {
                    reportOnClose = false;
                    Log.Information("Context menu opened and closed without a crash after the last session crashed with one");
                    Telemetry.TrackEvent("ContextMenuClosedAfterCrash", new Dictionary<string, string> { { "Ext", GetExtFromLast() } });
                }
                File.Delete(path);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not remove the context menu breadcrumb");
            }
        }

        /// <summary>
        /// True when the last session ended while a shell context menu was open.
        /// </summary>
        public static bool IsLastSilentlyCrashedWithContextMenu()
        {
            return File.Exists(TempFilePath);
        }

        /// <summary>
        /// The extension (with its dot) of the item whose menu was open, or null when there is no
        /// breadcrumb.
        /// </summary>
        public static string GetExtFromLast()
        {
            try
            {
                if (!File.Exists(TempFilePath))
                    return null;
                return Path.GetExtension(File.ReadAllText(TempFilePath).Trim());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not read the context menu breadcrumb");
                return null;
            }
        }
    }
}
