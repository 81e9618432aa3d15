/*
 * Builds diagnostic text about the machine, the running process and the application's settings,
 * for crash reports and telemetry. Hardware details come from WMI queries, GUI handle counts come
 * from a P/Invoke into User32, and settings are read from Settings.Default and MainSettings.
 * GetAllSettings2 is the widest report: it chains most of the other helpers into one string, and
 * each call also raises and saves the crash counter. GetStats and GetStatsOld describe one
 * window's layout plus settings, as a key-value map and as comma-separated lines. MsgRingbuffer is
 * a public ring buffer of window-message numbers that GetTranslatedMsgRingBuffer turns into
 * readable names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Melratra.Helpers;
using Melratra.Properties;

namespace Melratra
{
    /// <summary>
    /// Static helpers only. Most methods catch every exception and return whatever text they
    /// gathered so far or a fallback value, so a diagnostic failure never reaches the caller.
    /// GetGDIHandleCount and GetStatsOld do not catch, so their exceptions propagate.
    /// </summary>
    internal class cLog
    {

        /// <summary>
        /// Win32 call that returns the count of GDI (flag 0) or USER (flag 1) objects held by the
        /// process behind the handle. It is used both in the crash report and in GetGDIHandleCount.
        /// </summary>
        [DllImport("User32")]
        private static extern int GetGuiResources(IntPtr hProcess, int uiFlags);

        /// <summary>
        /// Public, shared ring of window-message numbers as ints. GetTranslatedMsgRingBuffer reads
        /// the last 50 entries, casts each one to uint and translates it.
        /// </summary>
        public static SimpleRingBuffer<int> MsgRingbuffer = new SimpleRingBuffer<int>(50, true);

        /// <summary>
        /// Returns the volume serial number of drive C: as WMI reports it, or "UNKNOWN" when the
        /// query fails for any reason. GetStatsOld puts it first as the "id" line.
        /// </summary>
        public static string GetHDDID()
        {
            try
            {
                // Binds directly to the Win32_LogicalDisk instance whose DeviceID is c:. Get()
                // loads its properties, and it throws if the drive or the WMI service is
                // unavailable.
                ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"c:\"");
                disk.Get();

                // If the property is null, as it can be for some volumes, ToString throws. The
                // catch below then turns that into "UNKNOWN".
                var id = disk["VolumeSerialNumber"].ToString();

                return id;

            }
            catch
            {
                // Any failure, whether in WMI access, a missing drive or a null property, ends up
                // here.
                return "UNKNOWN";
            }
        }

        private static bool alreadySentCrashReport = false;
        private static string lastErrorLine = "";

        /// <summary>
        /// Lists every video controller WMI reports, with three lines per adapter: name, driver
        /// version and, when present, RAM in MB. A failure partway through keeps the text built for
        /// earlier adapters and drops the rest. The method returns an empty string if nothing was
        /// read.
        /// </summary>
        public static string GetGPU()
        {
            var results = "";
            try
            {
                // Win32_VideoController has one instance per display adapter, including virtual or
                // remote-display adapters when present.
                ManagementObjectSearcher objvide = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");

                //Set ManagementObject object for the searcher 
                foreach (ManagementObject obj in objvide.Get())
                {
                    // A null Name or DriverVersion throws here and jumps to the empty catch, which
                    // ends the loop early.
                    results += "Video Card: " + obj["Name"].ToString() + Environment.NewLine;
                    results += "Video Driver: " + obj["DriverVersion"].ToString() + Environment.NewLine;

                    // AdapterRAM can be missing for some adapters, so that line is skipped rather
                    // than failing the whole adapter.
                    if (obj["AdapterRAM"] != null)
                    {
                        // AdapterRAM is in bytes, and dividing twice by 1024 gives MB. For
                        // example, 4294967296 gives 4096. double.Parse uses the current culture,
                        // but the WMI value is a plain integer string.
                        double videoram1 = (double.Parse(obj["AdapterRAM"].ToString()) / 1024 / 1024);
                        results += "Video RAM: " + videoram1.ToString() + " MB";
                    }
                    // Ends the block for this adapter. When the RAM line was written without its
                    // own newline, this also terminates it.
                    results += Environment.NewLine;
                }
            }
            catch { }
            return results;
        }

        /// <summary>
        /// Returns a multi-line "Name: value" listing of version, screen work area and many user
        /// settings, with "-" lines separating groups. Nothing here is caught: a null string
        /// setting makes ToString throw to the caller. GetAllSettings2 catches that, so in its
        /// report the listing is simply missing.
        /// </summary>
        public static string GetAllSettings()
        {
            List<string> results = new List<string>();

            // Version can be null. Concatenating a null gives "Version: " with nothing after it
            // instead of throwing.
            results.Add("Version: " + Assembly.GetExecutingAssembly().GetName().Version?.ToString());
            results.Add("IsPro: " + Settings.Default.IsPro.ToString());
            results.Add("ProgramRelease: " + MainSettings.Instance.ProgramRelease.ToString());
            results.Add("-");

            // Identify screen type
            var screenWidth = SystemParameters.WorkArea.Width;
            var screenHeight = SystemParameters.WorkArea.Height;

            // WorkArea is the primary screen's area minus the taskbar, in WPF device-independent
            // units. On a 150% DPI screen, a 1920 pixel wide area reports 1280.
            results.Add("screenWidth: " + screenWidth.ToString());
            results.Add("screenHeight: " + screenHeight.ToString());
            results.Add("-");

            results.Add("Theme: " + Settings.Default.ThemeName.ToString());
            results.Add("FolderIconsTheme: " + Settings.Default.FolderIconsTheme.ToString());
            results.Add("MainFolderIcon: " + Settings.Default.MainFolderIcon.ToString());
            results.Add("FileIconsTheme: " + Settings.Default.FileIconsTheme.ToString());
            results.Add("-");

            results.Add("MetaMaxLineCount: " + Settings.Default.MetaMaxLineCount.ToString());
            results.Add("MetaTextExtensions: " + Settings.Default.MetaTextExtensions.ToString());
            results.Add("-");

            results.Add("Boldify Numbers: " + Settings.Default.BoldifyNumbers.ToString());
            results.Add("-");

            results.Add("InterceptPaste: " + Settings.Default.InterceptPaste.ToString());
            results.Add("-");
            results.Add("Item Font Size: " + Settings.Default.ItemFontSize.ToString());
            results.Add("-");

            results.Add("ShowFileExtension: " + Settings.Default.ShowFileExtension.ToString());
            results.Add("-");

            results.Add("FileAgeType: " + Settings.Default.FileAgeType.ToString());
            results.Add("FileAgeSaturation: " + Settings.Default.FileAgeSaturation.ToString());
            results.Add("FileAgeLuma: " + Settings.Default.FileAgeLuma.ToString());
            results.Add("-");

            results.Add("Taskmaster Mode: " + Settings.Default.TaskmasterMode.ToString());
            results.Add("-");

            results.Add("Show system files: " + Settings.Default.ShowSystemFiles.ToString());
            results.Add("-");

            results.Add("ShellUseNewThread: " + Settings.Default.ShellUseNewThread.ToString());
            results.Add("FoldersSortByNameAlways: " + Settings.Default.FoldersSortByNameAlways.ToString());
            // Each line reads one setting and adds it verbatim. Lines written without a colon
            // after the name differ only in formatting.
            results.Add("FolderColumnsMode: " + Settings.Default.FolderColumnsMode.ToString());  
            results.Add("UseAcrylic: " + Settings.Default.UseAcrylic.ToString());
            results.Add("UseHardwareRendering " + Settings.Default.UseHardwareRendering.ToString());
            results.Add("SelectFirstItem " + Settings.Default.SelectFirstItem.ToString());
            results.Add("UsePdfHandler " + Settings.Default.UsePdfHandler.ToString());
            results.Add("UseQuickLook " + Settings.Default.UseQuickLook.ToString());
            results.Add("ThumbnailBlacklist " + Settings.Default.ThumbnailBlacklist.ToString());
            results.Add("UsePdfHandler " + Settings.Default.UsePdfHandler.ToString());
            results.Add("MinimizeToTray " + Settings.Default.MinimizeToTray.ToString());
            results.Add("UseMebibytes " + Settings.Default.UseMebibytes.ToString());
            results.Add("Runs: " + Settings.Default.NumberOfRuns.ToString());
            results.Add("Crashes: " + Settings.Default.NumberOfCrashes.ToString());
            results.Add("NewTabClonesCurrent: " + Settings.Default.NewTabClonesCurrent.ToString());
                                    
            results.Add("RestoreSession: " + Settings.Default.RestoreSession.ToString());
            results.Add("DefaultBrowserLayout: " + Settings.Default.DefaultBrowserLayout.ToString());
            results.Add("CreateTabAfterCurrent: " + Settings.Default.CreateTabAfterCurrent.ToString());
            results.Add("ShowFileAgeIndicator: " + Settings.Default.ShowFileAgeIndicator.ToString());
            results.Add("UseMelratraUpdater: " + Settings.Default.UseMelratraUpdater.ToString());
            results.Add("OpenConnectorOnStart: " + Settings.Default.OpenConnectorOnStart.ToString());
            results.Add("UsePerPaneWatchers: " + Settings.Default.UsePerPaneWatchers.ToString());
            


            // The lines are joined with the platform newline, and there is no trailing newline.
            // The caller adds one when appending.
            string s = string.Join(Environment.NewLine, results.ToArray());
            return s;

        }

        /// <summary>
        /// Assembles the full crash-report text. It covers font, theme, up to eight masked
        /// destination paths, OS and process facts, the GPU, GUI handle counts, queue and change
        /// counters, program-folder counts, OS name, domain hash and finally GetAllSettings.
        /// Calling it also increments NumberOfCrashes and saves settings, so each call counts as
        /// one crash.
        /// </summary>
        private static string GetAllSettings2()
        {
            string s = "";

            // The outer catch keeps whatever text was built before a failure. Sections that can
            // fail independently have their own try so one problem does not cut off everything
            // after it.
            try
            {
                s += "- Font: " + Settings.Default.Font + Environment.NewLine;

                s += "- UseAcrylic: " + Settings.Default.UseAcrylic.ToString() + Environment.NewLine;
               
                s += "- Theme: " + Settings.Default.ThemeName + Environment.NewLine;

                // Reading the destinations collection may fail, for example while it is being
                // changed. This inner catch lets the rest of the report continue.
                try
                {
                    // At most the first eight destinations are listed. With three destinations,
                    // the loop runs three times.
                    for (int i = 0; i < Math.Min(PathsSingleton.Instance.DestinationsCollection.Count, 8); i++)
                    {
                        var item = PathsSingleton.Instance.DestinationsCollection[i];
                        var path = item.FullPath;
                        // Paths containing "Users" (case-sensitive) are left out entirely. The
                        // others are written only in masked form.
                        if (!path.Contains("Users"))
                        {

                            // Replaces the lowercase letters a, e, i, o, u, r and m with x,
                            // keeping the path's shape and drive letter. For example,
                            // "D:\Projects" becomes "D:\Pxxjxcts". Uppercase letters are not
                            // changed.
                            s += path.Replace("a", "x").Replace("e", "x").Replace("i", "x").Replace("o", "x").Replace("u", "x").Replace("r", "x").Replace("m", "x") + Environment.NewLine;
                        }
                    }
                }
                catch
                {

                }

                // OSVersion.ToString gives the platform and version string that the runtime
                // reports.
                s += "OSVersion: " + Environment.OSVersion.ToString() + Environment.NewLine;
                s += "Running from " + ResourcesHelper.ProgramDir + Environment.NewLine;

                // Seconds since program start, formatted with "#", rounds to a whole number: 125.6
                // becomes "126". A value under 0.5 produces an empty string. Its own try keeps a
                // failure here from ending the report.
                try { s += "Running time: " + (DateTime.Now - MainSettings.programStartTime).TotalSeconds.ToString("#") + Environment.NewLine; } catch { }
                s += "DPI Scale " + MainSettings.Instance.DPI.ToString() + Environment.NewLine;

                s += "Version " + Assembly.GetExecutingAssembly().GetName().Version?.ToString() + Environment.NewLine;
                // Only a 64-bit process adds a line. A 32-bit process adds nothing here.
                if (Environment.Is64BitProcess)
                {
                    s += "64 bit" + Environment.NewLine;
                }
                s += DateTime.Now.ToString() + Environment.NewLine;
                // Reports whether the portable settings file exists at its expected path, without
                // reading it.
                s += "Settings exist " + cHelperFiles.FileExists(SettingsManager.PortableSettingsFullPath).ToString() + Environment.NewLine;
                s += "CurrentCulture is " + System.Globalization.CultureInfo.CurrentCulture.Name + Environment.NewLine;

                // GetGPU catches its own errors and may contribute an empty string.
                s += GetGPU();

                // Handle counts are a measure of GUI resource use by this process. Obtaining the
                // process or its handle can fail, and this catch keeps the rest of the report.
                try
                {
                    using (Process proc = Process.GetCurrentProcess())
                    {
                        const int GR_GDIOBJECTS = 0;
                        const int GR_USEROBJECTS = 1;

                        // The flag values match the Win32 GR_GDIOBJECTS and GR_USEROBJECTS
                        // constants.
                        int gdiHandles = GetGuiResources(proc.Handle, GR_GDIOBJECTS);
                        s += "gdiHandles: " + gdiHandles.ToString() + Environment.NewLine;

                        int userHandles = GetGuiResources(proc.Handle, GR_USEROBJECTS);
                        s += "userHandles: " + userHandles.ToString() + Environment.NewLine;

                        s += "contextMenuTimesOpen: " + JamShellContextMenu.contextMenuTimesOpen.ToString() + Environment.NewLine;

                    }
                }
                catch
                {

                }
                s += Environment.NewLine;
                // Both counters are static values held elsewhere. The second is written as a bare
                // number with no label.
                s += "Dispatcher queue " + WindowManager.tempQueueLength.ToString() + Environment.NewLine;
                s += FSW.totalChanges.ToString() + Environment.NewLine;

                // Counts the entries in the folder of the entry assembly. Enumeration can fail,
                // for example on access rights, so it has its own catch.
                try
                {
                    var programDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                    var files = Directory.EnumerateFiles(programDir);
                    var folders = Directory.EnumerateDirectories(programDir);
                    // Count() enumerates each sequence to its end. A folder with 40 files and 3
                    // subfolders gives "Program dir contains 40 files and 3 folders".
                    s += string.Format("Program dir contains {0} files and {1} folders", files.Count(), folders.Count()) + Environment.NewLine;




                }
                catch
                {

                }

                s += "Inner Exception information:" + Environment.NewLine;

                s += LicHelper.GetOSName() + Environment.NewLine;
                s += "Domain Hash: " + LicHelper.GetDomainHash() + Environment.NewLine;


                // Increments and persists the crash counter as part of building the report. A save
                // failure is ignored, and the counter change then stays in memory only.
                try
                {
                    Settings.Default.NumberOfCrashes += 1;
                    Settings.Default.Save();
                }
                catch
                {

                }

                // Appended last, so a throw inside GetAllSettings loses only this block.
                // Everything before it is returned by the outer catch path.
                s += GetAllSettings() + Environment.NewLine;

            }
            catch
            {

            }

            // Never null. On an early failure it may be an empty string.
            return s;

        }

        /// <summary>
        /// Returns the contents of the 'settings.xml' of the portable settings provider
        /// </summary>
        /// <returns>The content of settings.xml or some text to indicate there was no file to get content from</returns>
        internal static string GetSettingsText()
        {
            // FileShare.ReadWrite lets the read succeed even when another handle has the settings
            // file open for writing. A missing file or other I/O error falls through to the
            // fallback text.
            try
            {
                string fullPath = SettingsManager.PortableSettingsFullPath;
                using (FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string settings = sr.ReadToEnd();
                        return settings;
                    }
                }
            }
            catch
            {
            }

            // Returned for any failure, so callers cannot tell a missing file from an unreadable
            // one.
            return "Couldn't get Settings";
        }

        /// <summary>
        /// Reads a whole text file and returns an empty string on any failure, including a missing
        /// file or a null or invalid path. SendThemeFile relies on that empty result to skip
        /// sending.
        /// </summary>
        internal static string GetTextFromFile(string fullpath)
        {
            try
            {
                // Opens read-only while allowing other readers and writers, so a file in use by
                // the app can still be read.
                using (FileStream fs = new FileStream(fullpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        var fileContent = sr.ReadToEnd();
                        return fileContent;
                    }
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Sends the current theme file's name and contents through telemetry. Any failure,
        /// including an empty or unreadable theme file, sends nothing.
        /// </summary>
        internal static void SendThemeFile()
        {
            try
            {
                var themesDir = ResourcesHelper.GetThemesDir();
                // ThemeName is used as the file name inside the themes folder. If it names a file
                // that does not exist, GetTextFromFile returns an empty string.
                var themePath = Path.Combine(themesDir, Settings.Default.ThemeName);
                var themeFileContent = GetTextFromFile(themePath);

                if (!string.IsNullOrEmpty(themeFileContent))
                {
                    // The exception is never thrown. It only carries the theme name on the first
                    // line and the file text after it, because TrackException is the channel used
                    // to send it.
                    var ex = new Exception(Settings.Default.ThemeName + Environment.NewLine + themeFileContent);
                    Telemetry.TrackException(ex);
                }
            }
            catch
            {

            }
        }

        internal static void SendReportDEL(string userFeedback, string information, string subject, bool asyncSend = true) 
        {

        }

        /// <summary>
        /// Returns the current number of GDI objects held by this process. Unlike the crash report,
        /// it does not catch, so failures reach the caller.
        /// </summary>
        internal static int GetGDIHandleCount()
        {
            // Disposing the Process object releases the handle it opened, so repeated calls do not
            // accumulate handles.
            using (Process proc = Process.GetCurrentProcess())
            {
                const int GR_GDIOBJECTS = 0;

                int gdiHandles = GetGuiResources(proc.Handle, GR_GDIOBJECTS);
                return gdiHandles;
            }
        }

        /// <summary>
        /// Builds a setting-name to value map for telemetry, adding layout details when a window
        /// with properties is given. Dictionary.Add throws on a repeated key. That, or a null
        /// setting's ToString, is caught below: the exception is tracked and the entries added up
        /// to that point are returned.
        /// </summary>
        internal static Dictionary<string, string> GetStats(OCWindow win)
        {
            var results = new Dictionary<string, string>();

            try
            {
                // Every value goes through ToString, so enums appear by member name and booleans
                // as "True"/"False" in the current culture's format where that applies.
                results.Add("ItemFontSize", Settings.Default.ItemFontSize.ToString());
                results.Add("ListItemPadding", Settings.Default.ListItemPadding.ToString());
                results.Add("MenuItemPadding", Settings.Default.MenuItemPadding.ToString());
                results.Add("ThemeName", Settings.Default.ThemeName);
                results.Add("FolderIconsTheme", Settings.Default.FolderIconsTheme);
                results.Add("FileIconsTheme", Settings.Default.FileIconsTheme);
                results.Add("PreviewProgram", Settings.Default.PreviewProgram.ToString());
                results.Add("UseAcrylic", Settings.Default.UseAcrylic.ToString());
                results.Add("UseHardwareRendering", Settings.Default.UseHardwareRendering.ToString());
                results.Add("UsePixelScrolling", Settings.Default.UsePixelScrolling.ToString());
                results.Add("UseFileAgeColor", Settings.Default.UseFileAgeColor.ToString());
                results.Add("AutoSwitchToThumbView", Settings.Default.AutoSwitchToThumbView.ToString());
                results.Add("AnimationDuration", Settings.Default.AnimationDuration.ToString());
                results.Add("CloseToSystray", Settings.Default.CloseToSystray.ToString());
                results.Add("ColumnsCreateNewWithoutAnimating", Settings.Default.ColumnsCreateNewWithoutAnimating.ToString());
                results.Add("DateFormat", Settings.Default.DateFormat);
                results.Add("TimeFormat", Settings.Default.TimeFormat);
                results.Add("DefaultSortDirection", Settings.Default.DefaultSortDirection.ToString());
                results.Add("DefaultSortFilesBy", Settings.Default.DefaultSortFilesBy.ToString());
                results.Add("DefaultSortFoldersOnTop", Settings.Default.DefaultSortFoldersOnTop.ToString());
                results.Add("FoldersSortByNameAlways", Settings.Default.FoldersSortByNameAlways.ToString());
                results.Add("DragAlwaysMoves", Settings.Default.DragAlwaysMoves.ToString());
                results.Add("HandleAllArchives", Settings.Default.HandleAllArchives.ToString());
                results.Add("HideExtensionIfExtensionColumnVisible", Settings.Default.HideExtensionIfExtensionColumnVisible.ToString());
                results.Add("ShowTemporaryFiles", Settings.Default.ShowTemporaryFiles.ToString());
                results.Add("ShowHiddenFiles", Settings.Default.ShowHiddenFiles.ToString());
                results.Add("ShowSystemFiles", Settings.Default.ShowSystemFiles.ToString());
                results.Add("ShowMetadataOnNetwork", Settings.Default.ShowMetadataOnNetwork.ToString());
                results.Add("SingleClickOpensFile", Settings.Default.SingleClickOpensFile.ToString());
                results.Add("SingleClickOpensFolder", Settings.Default.SingleClickOpensFolder.ToString());
                results.Add("UseMebibytes", Settings.Default.UseMebibytes.ToString());
                // A null window, or one without properties, skips every window-specific key. The
                // global settings after this block are still added.
                if (win != null && win._ocWindowProperties != null)
                {
                    results.Add("WinType", win._ocWindowProperties.WinType.ToString());
                    results.Add("DefaultBrowserLayout", Settings.Default.DefaultBrowserLayout.ToString());
                    results.Add("Layout", win._ocWindowProperties.browsersLayoutSplit.ToString());
                    results.Add("Sidebar Expanded", win._ocWindowProperties.IsSidebarExpanded.ToString());
                    results.Add("Dual Pane", win._ocWindowProperties.SavedDualPane.ToString());

                    // Vertical and other layouts report different keys. Only the two "Preview
                    // Expanded" keys appear in both branches, and because the branches exclude
                    // each other, the keys are never added twice.
                    if (win._ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
                    {
                        results.Add("ColumnsAlignmentNavPane", Settings.Default.ColumnsAlignmentNavPane.ToString());
                        results.Add("Path Mode 1", win._ocWindowProperties.layout1Properties.IsPathMode.ToString());
                        results.Add("Path Mode 2", win._ocWindowProperties.layout2Properties.IsPathMode.ToString());
                        results.Add("Columns Height 1", win._ocWindowProperties.layout1Properties.DesiredColumnsHeight.ToString());
                        results.Add("Columns Height 2", win._ocWindowProperties.layout2Properties.DesiredColumnsHeight.ToString());
                        results.Add("Preview Expanded 1", win._ocWindowProperties.layout1Properties.IsPreviewExpandedInVerticalLayout.ToString());
                        results.Add("Preview Expanded 2", win._ocWindowProperties.layout2Properties.IsPreviewExpandedInVerticalLayout.ToString());
                    }
                    else
                    {
                        results.Add("ColumnsAlignment", Settings.Default.ColumnsAlignment.ToString());
                        results.Add("ColumnsMainPanelWidth", Settings.Default.ColumnsMainPanelWidth.ToString());
                        results.Add("Preview Expanded 1", win._ocWindowProperties.layout1Properties.IsPreviewExpandedInHorizontalLayout.ToString());
                        results.Add("Preview Expanded 2", win._ocWindowProperties.layout2Properties.IsPreviewExpandedInHorizontalLayout.ToString());
                    }


                    // Its own try keeps a failure while counting tabs from ending the whole map.
                    try
                    {
                        // If _browsers or CurrentBrowserViewTabs is null, the null-conditional
                        // chain yields null, and the key is stored with a null value instead of
                        // throwing.
                        results.Add("TotalTabs", win._browsers?.CurrentBrowserViewTabs?.FilesCollection.Count().ToString());
                    }
                    catch { }

                }
                    
                
                results.Add("NumberOfRuns", Settings.Default.NumberOfRuns.ToString());
                results.Add("NumberOfCrashes", Settings.Default.NumberOfCrashes.ToString());
                results.Add("SwitchToNewTab", Settings.Default.SwitchToNewTab.ToString());
                results.Add("OpenArgsPathInNewTab", Settings.Default.OpenArgsPathInNewTab.ToString());
                results.Add("ShowRenameSuggestions", Settings.Default.ShowRenameSuggestions.ToString());
                results.Add("OpenFlyoutOnDrag", Settings.Default.OpenFlyoutOnDrag.ToString());
                results.Add("ShowHistoryInSidebar", Settings.Default.ShowHistoryInSidebar.ToString());
                results.Add("SinglePassListing", Settings.Default.SinglePassListing.ToString());
                results.Add("PreviewFitPdf", Settings.Default.PreviewFitPdf.ToString());
                results.Add("PreviewSmoothInterpolate", Settings.Default.PreviewSmoothInterpolate.ToString());
                results.Add("StretchAllImagesInPreview", Settings.Default.StretchAllImagesInPreview.ToString());
                results.Add("CheckIfFolderExistsBeforeOpeningAsync", Settings.Default.CheckIfFolderExistsBeforeOpeningAsync.ToString());
                results.Add("FileViewDefaultName", Settings.Default.FileViewDefaultName.ToString());
                results.Add("DrawFilenameUnderThumb", Settings.Default.DrawFilenameUnderThumb.ToString());
                results.Add("OpenConnectorOnStart", Settings.Default.OpenConnectorOnStart.ToString());
                // The key name differs from the setting it reads (ShowWarningOnExtensionChange),
                // so consumers of the map see it as ShowExtensionRenameWarning.
                results.Add("ShowExtensionRenameWarning", Settings.Default.ShowWarningOnExtensionChange.ToString());
                results.Add("ShowScriptsButton", Settings.Default.ShowScriptsButton.ToString());
                results.Add("UserPerWindowIcons", Settings.Default.UserPerWindowIcons.ToString());
                results.Add("FocusVisualStyle", Settings.Default.FocusVisualStyle.ToString());
                results.Add("UseSmoothScrolling", Settings.Default.UseSmoothScrolling.ToString());
                results.Add("ShowNetworksInSidebar", Settings.Default.ShowNetworksInSidebar.ToString());
                results.Add("GetCloudThumbs", Settings.Default.GetCloudThumbs.ToString());
                results.Add("PreviewDownloadsCloudFiles", Settings.Default.PreviewDownloadsCloudFiles.ToString());
                results.Add("DisableTaskbarGrouping", Settings.Default.DisableTaskbarGrouping.ToString());
                results.Add("UseCustomShortcuts", Settings.Default.UseCustomShortcuts.ToString());
                results.Add("EmailNamingFormat", Settings.Default.EmailNamingFormat.ToString());
                results.Add("ShowOverlayOnShellContextMenu", Settings.Default.ShowOverlayOnShellContextMenu.ToString());
                results.Add("UseAcrylicMenu", Settings.Default.UseAcrylicMenu.ToString());
                results.Add("UseSystemTheme", Settings.Default.UseSystemTheme.ToString());
                results.Add("ShowFileAgeIndicator", Settings.Default.ShowFileAgeIndicator.ToString());
                results.Add("CommandShell", Settings.Default.CommandShell.ToString());
                results.Add("ExcludedShellContextMenuItems", Settings.Default.ExcludedShellContextMenuItems.ToString());
                results.Add("PowershellArguments", Settings.Default.PowershellArguments.ToString());
                results.Add("ShowFolderSize", Settings.Default.ShowFolderSize.ToString());
                results.Add("MetaTextExtensions", Settings.Default.MetaTextExtensions.ToString());
                results.Add("ThumbnailBlacklist", Settings.Default.ThumbnailBlacklist.ToString());
                results.Add("MainFolderIcon", Settings.Default.MainFolderIcon.ToString());
                results.Add("Font", Settings.Default.Font.ToString());
                results.Add("TerminalArguments", Settings.Default.TerminalArguments.ToString());
                results.Add("ScrollbarType", Settings.Default.ScrollbarType.ToString());
                results.Add("FileSizeFormat", Settings.Default.FileSizeFormat.ToString());
                results.Add("MetaMaxLineCount", Settings.Default.MetaMaxLineCount.ToString());
                results.Add("ShowFilesViewToolbar", Settings.Default.ShowFilesViewToolbar.ToString());
                results.Add("CustomShellArguments", Settings.Default.CustomShellArguments.ToString());
                results.Add("FileNameTrimming", Settings.Default.FileNameTrimming.ToString());
                results.Add("FLBTitleVisibility", Settings.Default.FLBTitleVisibility.ToString());
                results.Add("FLBSummaryVisibility", Settings.Default.FLBSummaryVisibility.ToString());
                results.Add("FLBNavButtonsVisibility", Settings.Default.FLBNavButtonsVisibility.ToString());
                results.Add("FLBSortButtonsVisibility", Settings.Default.FLBSortButtonsVisibility.ToString());
                results.Add("UseSingleNewItemButton", Settings.Default.UseSingleNewItemButton.ToString());
                results.Add("ButtonsToolbarVisibility", Settings.Default.ButtonsToolbarVisibility.ToString());
                results.Add("SentOnDateFormat", Settings.Default.SentOnDateFormat.ToString());
                results.Add("HiddenFilesExtList", Settings.Default.HiddenFilesExtList.ToString());
                results.Add("HiddenFilesPrefixList", Settings.Default.HiddenFilesPrefixList.ToString());
                results.Add("HiddenFilesList", Settings.Default.HiddenFilesList.ToString());
                results.Add("ShowKeepFoldersOnTopToggle", Settings.Default.ShowKeepFoldersOnTopToggle.ToString());
                results.Add("FixLongPathOp", Settings.Default.FixLongPathOp.ToString());
                results.Add("SearchHiddenBackgroundImage", Settings.Default.SearchHiddenBackgroundImage.ToString());
                results.Add("LiveSorting", Settings.Default.LiveSorting.ToString());
                results.Add("VideoDownloadCMD", Settings.Default.VideoDownloadCMD.ToString());
                results.Add("AudioDownloadCMD", Settings.Default.AudioDownloadCMD.ToString());
                results.Add("UseExplorerDialogForRename", Settings.Default.UseExplorerDialogForRename.ToString());
                results.Add("ExtensionsExecutable", Settings.Default.ExtensionsExecutable.ToString());
                results.Add("ExtensionsVideo", Settings.Default.ExtensionsVideo.ToString());
                results.Add("ExtensionsPhoto", Settings.Default.ExtensionsPhoto.ToString());
                results.Add("ExtensionsAudio", Settings.Default.ExtensionsAudio.ToString());
                results.Add("ExtensionsImage", Settings.Default.ExtensionsImage.ToString());
                results.Add("ExtensionsDocument", Settings.Default.ExtensionsDocument.ToString());
                results.Add("ExtensionsArchive", Settings.Default.ExtensionsArchive.ToString());
                results.Add("MouseDebounceTime", Settings.Default.MouseDebounceTime.ToString());
                results.Add("OfficeFilesWorkaround", Settings.Default.OfficeFilesWorkaround.ToString());
                results.Add("AltRenameMethod", Settings.Default.AltRenameMethod.ToString());
                results.Add("TaskmasterTermsAccepted", Settings.Default.TaskmasterTermsAccepted.ToString());
                results.Add("TextRenderMode", Settings.Default.TextRenderMode.ToString());
                results.Add("CacheIcons", Settings.Default.CacheIcons.ToString());
                results.Add("IsEdu", Settings.Default.IsEdu.ToString());
                results.Add("AllowSystemCachedThumbs", Settings.Default.AllowSystemCachedThumbs.ToString());
                results.Add("RemoveDuplicatesFromTabsHistory", Settings.Default.RemoveDuplicatesFromTabsHistory.ToString());
                results.Add("ThumbBlacklistLoose", Settings.Default.ThumbBlacklistLoose.ToString());
                results.Add("PreviewTextMaxLength", Settings.Default.PreviewTextMaxLength.ToString());
                results.Add("ShowTaskmasterButton", Settings.Default.ShowTaskmasterButton.ToString());
                results.Add("CopyPathFormat", Settings.Default.CopyPathFormat.ToString());
                results.Add("ScriptsV2", Settings.Default.ScriptsV2.ToString());
                results.Add("AddShortcutText", Settings.Default.AddShortcutText.ToString());
                results.Add("ShowMainToolbar", Settings.Default.ShowMainToolbar.ToString());
                results.Add("TipUnityShow", Settings.Default.TipUnityShow.ToString());
                results.Add("FolderThumbStyle", Settings.Default.FolderThumbStyle.ToString());
                results.Add("HotkeyChar", Settings.Default.HotkeyChar.ToString());
                results.Add("HotkeyModifier", Settings.Default.HotkeyModifier.ToString());
                results.Add("ReplaceTitleBarButtons", Settings.Default.ReplaceTitleBarButtons.ToString());
                results.Add("PasteFromBackgroundMenu", Settings.Default.PasteFromBackgroundMenu.ToString());
            }
            catch(Exception ex)
            {
                Telemetry.TrackException(ex);
            }
            // May be partial after a caught failure, but it is never null.
            return results;            
        }

        /// <summary>
        /// Produces "key,value" lines, with no escaping of commas inside values. The first line is
        /// the disk id. Many settings are listed only when they differ from a fixed value written
        /// in each check, so an unchanged setting is left out. Nothing is caught: an exception
        /// propagates to the caller.
        /// </summary>
        internal static string GetStatsOld(OCWindow win)
        {
            var results = new List<string>();
            

            // GetHDDID already returns a string and never throws, so this line is always present.
            results.Add("id," + GetHDDID().ToString());            
            // Font size 12 is omitted. A value of 14 produces "ItemFontSize,14".
            if(Settings.Default.ItemFontSize != 12)
            {
                results.Add("ItemFontSize," + Settings.Default.ItemFontSize.ToString());                
            }
            results.Add("ThemeName," + Settings.Default.ThemeName);
            results.Add("FolderIconsTheme," + Settings.Default.FolderIconsTheme);            
            results.Add("UseQuickLook," + Settings.Default.UseQuickLook.ToString());
            if (Settings.Default.UseAcrylic != true)
            {                
                results.Add("UseAcrylic," + Settings.Default.UseAcrylic.ToString());
            }
            if(Settings.Default.UsePixelScrolling != false)
            {                
                results.Add("UsePixelScrolling," + Settings.Default.UsePixelScrolling.ToString());
            }
            if(Settings.Default.UseFileAgeColor != true)
            {                
                results.Add("UseFileAgeColor," + Settings.Default.UseFileAgeColor.ToString());
            }
            results.Add("AutoSwitchToThumbView," + Settings.Default.AutoSwitchToThumbView.ToString());
            results.Add("AnimationDuration," + Settings.Default.AnimationDuration.ToString());
            results.Add("CloseToSystray," + Settings.Default.CloseToSystray.ToString());
            results.Add("ColumnsCreateNewWithoutAnimating," + Settings.Default.ColumnsCreateNewWithoutAnimating.ToString());
            // String comparison is exact and case-sensitive, so "yyyy-MM-dd" is left out but
            // "YYYY-MM-DD" is listed.
            if(Settings.Default.DateFormat != "yyyy-MM-dd")
            {                
                results.Add("DateFormat," + Settings.Default.DateFormat);
            }
            if(Settings.Default.TimeFormat != "HH:mm")
            {                
                results.Add("TimeFormat," + Settings.Default.TimeFormat);
            }
            // Enum settings are compared by their underlying number. Only a value other than 0 is
            // listed, and it is written by member name.
            if((int)Settings.Default.DefaultSortDirection != 0)
            {                
                results.Add("DefaultSortDirection," + Settings.Default.DefaultSortDirection.ToString());
            }
            if((int)Settings.Default.DefaultSortFilesBy != 0)
            {                
                results.Add("DefaultSortFilesBy," + Settings.Default.DefaultSortFilesBy.ToString());
            }
            if(Settings.Default.DefaultSortFoldersOnTop != true)
            {                
                results.Add("DefaultSortFoldersOnTop," + Settings.Default.DefaultSortFoldersOnTop.ToString());
            }
            if(Settings.Default.FoldersSortByNameAlways != false)
            {                
                results.Add("FoldersSortByNameAlways," + Settings.Default.FoldersSortByNameAlways.ToString());
            }
            if(Settings.Default.DragAlwaysMoves != true)
            {                
                results.Add("DragAlwaysMoves," + Settings.Default.DragAlwaysMoves.ToString());
            }
            if(Settings.Default.HandleAllArchives != true)
            {                
                results.Add("HandleAllArchives," + Settings.Default.HandleAllArchives.ToString());
            }
            if(Settings.Default.HideExtensionIfExtensionColumnVisible != true)
            {                
                results.Add("HideExtensionIfExtensionColumnVisible," + Settings.Default.HideExtensionIfExtensionColumnVisible.ToString());
            }
            if(Settings.Default.HideTempFiles != true)
            {                
                results.Add("HideTempFiles," + Settings.Default.HideTempFiles.ToString());
            }
            if(Settings.Default.ShowHiddenFiles != false)
            {                
                results.Add("ShowHiddenFiles," + Settings.Default.ShowHiddenFiles.ToString());
            }
            if(Settings.Default.ShowSystemFiles != false)
            {                
                results.Add("ShowSystemFiles," + Settings.Default.ShowSystemFiles.ToString());
            }
            if(Settings.Default.ShowMetadataOnNetwork != false)
            {                
                results.Add("ShowMetadataOnNetwork," + Settings.Default.ShowMetadataOnNetwork.ToString());
            }
            if(Settings.Default.SingleClickOpensFile != false)
            {                
                results.Add("SingleClickOpensFile," + Settings.Default.SingleClickOpensFile.ToString());
            }
            if(Settings.Default.SingleClickOpensFolder != false)
            {                
                results.Add("SingleClickOpensFolder," + Settings.Default.SingleClickOpensFolder.ToString());
            }
            if(Settings.Default.UseMebibytes != false)
            {                
                results.Add("UseMebibytes," + Settings.Default.UseMebibytes.ToString());
            }
            // The window block matches the one in GetStats, minus WinType and the tab count, and
            // is skipped the same way for a null window or one without properties.
            if (win != null && win._ocWindowProperties!=null) 
            {
                results.Add("DefaultBrowserLayout," + Settings.Default.DefaultBrowserLayout.ToString());
                results.Add("Layout," + win._ocWindowProperties.browsersLayoutSplit.ToString());
                results.Add("Sidebar Expanded," + win._ocWindowProperties.IsSidebarExpanded.ToString());
                results.Add("Dual Pane," + win._ocWindowProperties.SavedDualPane.ToString());

                if (win._ocWindowProperties.browsersLayoutSplit == BrowsersLayoutSplits.Vertical)
                {
                    results.Add("ColumnsAlignmentNavPane," + Settings.Default.ColumnsAlignmentNavPane.ToString());
                    results.Add("Path Mode 1," + win._ocWindowProperties.layout1Properties.IsPathMode.ToString());
                    results.Add("Path Mode 2," + win._ocWindowProperties.layout2Properties.IsPathMode.ToString());
                    results.Add("Columns Height 1," + win._ocWindowProperties.layout1Properties.DesiredColumnsHeight.ToString());
                    results.Add("Columns Height 2," + win._ocWindowProperties.layout2Properties.DesiredColumnsHeight.ToString());
                    results.Add("Preview Expanded 1," + win._ocWindowProperties.layout1Properties.IsPreviewExpandedInVerticalLayout.ToString());
                    results.Add("Preview Expanded 2," + win._ocWindowProperties.layout2Properties.IsPreviewExpandedInVerticalLayout.ToString());
                }
                else
                {
                    results.Add("ColumnsAlignment," + Settings.Default.ColumnsAlignment.ToString());
                    results.Add("ColumnsMainPanelWidth," + Settings.Default.ColumnsMainPanelWidth.ToString());
                    results.Add("Preview Expanded 1," + win._ocWindowProperties.layout1Properties.IsPreviewExpandedInHorizontalLayout.ToString());
                    results.Add("Preview Expanded 2," + win._ocWindowProperties.layout2Properties.IsPreviewExpandedInHorizontalLayout.ToString());
                }
            }

            results.Add("NumberOfRuns," + Settings.Default.NumberOfRuns.ToString());
            results.Add("NumberOfCrashes," + Settings.Default.NumberOfCrashes.ToString());


            // Lines are joined with the platform newline, with no trailing newline.
            string s = string.Join(Environment.NewLine, results);
            return s;
        }

        /// <summary>
        /// Renders the last 50 values of MsgRingbuffer, one translated message name per line, each
        /// followed by a newline. Both the order and how many entries come back follow GetLastX.
        /// </summary>
        public static string GetTranslatedMsgRingBuffer()
        {
            string translatedMsgs = "";
            // The requested count matches the 50 passed to the buffer's constructor, so the whole
            // ring is read when it is full.
            var arr = MsgRingbuffer.GetLastX(50);
            for(int i = 0; i<arr.Length;i++)
            {
                // Each stored int is cast to uint before translation. Repeated string
                // concatenation is acceptable here because there are at most 50 lines.
                translatedMsgs += WindowMessageTranslation.TranslateMessage((uint)arr[i]) + Environment.NewLine;
            }

            return translatedMsgs;
        }
    }
}
