/*
 * Resolves, creates and caches the folders under the settings directory that hold resources,
 * themes, templates, icons, automator files and scripts. When one of these folders is empty, it is
 * filled from a folder beside the running executable. Cached paths live in private static fields
 * that are filled on first access, and ResetResourcesDirs clears only some of them.
 * EnsureResourcesDir is the shared filling routine: it checks the settings copy, then moves,
 * merges or copies the install copy, trying up to three times. The icon helpers build size
 * subfolders named after 16 times PixelsPerDip and write resized PNGs into them, so later calls
 * can read those files directly.
 */
using System;
using System.IO;
using System.Linq;
using from=Alphaleonis.Win32.Filesystem;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Serilog;
using System.Diagnostics;

namespace Melratra
{
    /// <summary>
    /// All members are static, so every cached path is shared by all callers in the process.
    /// </summary>
    internal static class ResourcesHelper
    {
        #region Resources dir

        /// <summary>
        /// Cache for GetResourcesDir. ResetResourcesDirs leaves it set, so the path found on the
        /// first call is kept for the life of the process.
        /// </summary>
        private static string resourcesDir;  // the only one derived from settings dir
        private static string themeResourcesDir;

        /// <summary>
        /// Caches for the FileTemplatesDir and FileDesignsDir properties. Once set, nothing in this
        /// class clears them.
        /// </summary>
        private static string _fileTemplatesDir;
        private static string _fileDesignsDir;

        /// <summary>
        /// Caches for the custom icon folders. They stay empty while no folder exists, so the
        /// lookup is repeated on each call. ResetResourcesDirs clears them.
        /// </summary>
        private static string _customFileIconsDir;
        private static string _customFolderIconsDir;

        /// <summary>
        /// Caches for FileAutomatorDir and ScriptsDir. Like the templates cache, they are never
        /// cleared here.
        /// </summary>
        private static string _fileAutomatorDir;
        private static string _scriptsDir;

        // Settings
        public static string GetResourcesDir()
        {
            // The path is combined and the folder created only once. Later calls return the cached
            // string without checking that the folder still exists.
            if (string.IsNullOrEmpty(resourcesDir))
            {
                resourcesDir = from::Path.Combine(SettingsManager.AllSettingsDir, "Resources");
                if (!cHelperFiles.DirectoryExists(resourcesDir))
                {
                    from::Directory.CreateDirectory(resourcesDir);
                }
            }
            return resourcesDir;
        }

        public static string GetResourceDirInstall(string subfolder)
        {
            // A path beside the executable, for example ProgramDir\Resources\MenuIcons for
            // subfolder MenuIcons. EnsureResourcesDir may append Install to it.
            return from::Path.Combine(ProgramDir, "Resources", subfolder);
        }

        public static string GetResourceDir(string subfolder)
        {
            // Going through GetResourcesDir creates the Resources root as a side effect, but the
            // subfolder itself is not created.
            return from::Path.Combine(GetResourcesDir(), subfolder);
        }

        public static string GetThemesDir()
        {
            return from::Path.Combine(SettingsManager.AllSettingsDir, "Themes");
        }

        public static string GetThemeResourcesDir()
        {
            // The path is built from the ThemeName read on the first call. After ThemeName
            // changes, ResetResourcesDirs must run, or the old theme folder keeps being returned.
            if (string.IsNullOrEmpty(themeResourcesDir))
            {
                themeResourcesDir = from::Path.Combine(SettingsManager.AllSettingsDir, "Themes",
                    Properties.Settings.Default.ThemeName);
                if (!cHelperFiles.DirectoryExists(themeResourcesDir))
                {
                    from::Directory.CreateDirectory(themeResourcesDir);
                }
            }
            return themeResourcesDir;
        }

        #endregion Resources dir

        #region File templates

        internal static string FileTemplatesDir
        {
            get
            {
                if (string.IsNullOrEmpty(_fileTemplatesDir))
                {
                    _fileTemplatesDir = EnsureDirTemplates();
                }
                return _fileTemplatesDir;
            }
        }

        /// <summary>
        /// Returns Templates when it already holds a file. Otherwise it fills it from
        /// TemplatesInstall: moved when settings live in the program folder, which removes the
        /// install folder, and copied otherwise. The path is returned even when neither folder
        /// exists.
        /// </summary>
        internal static string EnsureDirTemplates()
        {
            string defaultFolder = from::Path.Combine(SettingsManager.AllSettingsDir, "Templates");
            //Validate if folder exists and has any files
            if (cHelperFiles.DirectoryExists(defaultFolder))
            {
                var files = from::Directory.EnumerateFiles(defaultFolder);

                // Only top-level files count, so a Templates folder holding only subfolders is
                // treated as empty and filled again.
                if (files.Any())
                {
                    return defaultFolder;
                }
            }

            // the user has no templates, let's copy the default ones from the program install folder!
            var installTemplatesFolder = from::Path.Combine(ProgramDir, "TemplatesInstall");
            if (cHelperFiles.DirectoryExists(installTemplatesFolder))
            {
                if (MainSettings.ProgramSettingsDir == SettingsDirs.Program)
                {
                    from::Directory.Move(installTemplatesFolder, defaultFolder, from::MoveOptions.ReplaceExisting);
                }
                else
                {
                    from::Directory.Copy(installTemplatesFolder, defaultFolder, from::CopyOptions.AllowDecryptedDestination);
                }
            }
            return defaultFolder;
        }

        #endregion File templates

        #region Resources Dirs

        /// <summary>
        /// Returns Resources\subdir in the settings folder, filling it from the install copy when
        /// it is missing or has no entries. AlreadyInSettingsDir marks the case where the folder
        /// exists but is empty. That case takes the per-entry merge path instead of the
        /// whole-folder move.
        /// </summary>
        internal static string EnsureResourcesDir(string subdir)
        {
            bool AlreadyInSettingsDir = false;

            //Check settings folder
            string settingsDir = GetResourceDir(subdir);

            if (cHelperFiles.DirectoryExists(settingsDir))
            {
                AlreadyInSettingsDir = true;
                // Files and subfolders both count here, unlike the Templates check, which looks
                // only at files.
                var files = from::Directory.EnumerateFileSystemEntries(settingsDir, from::DirectoryEnumerationOptions.LargeCache, from::PathFormat.FullPath);

                if (files.Any())
                {
                    return settingsDir;
                }
            }

            var installPath = GetResourceDirInstall(subdir);

            // Safeguard, because I moved the templates to a different folder in the code
            // This is necessary for when you install the app to default install folder (c:/melratra) before you start it
            // THis can happen with string later, like MenuIcons, fileAutomator... but not File designs or file icons, so no need for those
            if (subdir == "FileDesigns" || subdir == "MenuIcons" || subdir == "FileAutomator" || subdir == "Scripts" || subdir == "ProgramIcons" || subdir == "MainFolderThumbnail")
            {
                installPath += "Install";
            }

            // Up to three attempts, with a 350 ms pause after each. If settings live in the
            // program folder and the install folder is absent, no branch breaks. All three rounds
            // then run before the path is returned.
            int ValidateTimes = 1;
            while (ValidateTimes <= 3)
            {
                try
                {
                    if (MainSettings.ProgramSettingsDir == SettingsDirs.Program)
                    {
                        if (cHelperFiles.DirectoryExists(installPath))
                        {
                            // The target exists but is empty. Only names absent from it are moved
                            // across, files first and then subfolders, and the install folder is
                            // deleted afterwards.
                            if (AlreadyInSettingsDir)
                            {
                                //Merge
                                var files = Directory.GetFiles(installPath);
                                foreach (var path in files)
                                {
                                    var filename = Path.GetFileName(path);
                                    var destPath = Path.Combine(settingsDir, filename);
                                    if (!cHelperFiles.FileExists(destPath))
                                    {
                                        from::File.Move(path, destPath, from::MoveOptions.CopyAllowed);
                                    }
                                }

                                var dirs = Directory.GetDirectories(installPath);
                                foreach (var path in dirs)
                                {
                                    var dirName = Path.GetFileName(path);
                                    var destPath = Path.Combine(settingsDir, dirName);

                                    if (!cHelperFiles.DirectoryExists(destPath))
                                    {
                                        from::Directory.Move(path, destPath, from::MoveOptions.CopyAllowed);
                                    }
                                }
                                from::Directory.Delete(installPath);
                                break;
                            }
                            else
                            {
                                try
                                {
                                    // The move replaces the target and may fall back to copying.
                                    // If the move throws, a plain copy is tried, and only a
                                    // failure of that copy reaches the retry handler.
                                    from::Directory.Move(installPath, settingsDir, from::MoveOptions.ReplaceExisting | from::MoveOptions.CopyAllowed);
                                }
                                catch
                                {
                                    from::Directory.Copy(installPath, settingsDir, from::CopyOptions.AllowDecryptedDestination);
                                }

                                break;
                            }
                        }
                    }
                    else
                    {
                        //Ensure folder exists
                        var resourcesDir = GetResourcesDir();
                        // The GetResourcesDir call above only makes sure the Resources root
                        // exists. The copy leaves the install folder in place, and the loop ends
                        // whether or not anything was copied.
                        if(cHelperFiles.DirectoryExists(installPath))
                            from::Directory.Copy(installPath, settingsDir, from::CopyOptions.AllowDecryptedDestination);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // On the second failure the exception is reported and rethrown, unless
                    // something locks files in the install folder, in which case a third try
                    // follows. Failures on the first and third tries are only logged. After a
                    // third failure the path is returned as is.
                    if (ValidateTimes == 2)
                    {
                        Telemetry.TrackException(ex);
                        // Before retrying for the third time, check if there are files or folders locked by other apps!
                        if (!cHelperFiles.IsAnythingLockingFilesInFolder(installPath))
                        {
                            // Throw an exception
                            throw;
                        }
                    }

                    Log.Error(ex.Message + " Attempt: " + ValidateTimes);

                    MyEventAggregator.LogException(ex);


                }

                ValidateTimes++;

                Thread.Sleep(350);
            }

            return settingsDir;
        }

        public static string FileDesignsDir
        {
            get
            {
                if (string.IsNullOrEmpty(_fileDesignsDir))
                {
                    // Filled and cached on first read. Later reads skip the filling logic.
                    _fileDesignsDir = EnsureResourcesDir("FileDesigns");
                }
                return _fileDesignsDir;
            }
        }

        #endregion Resource Dirs

        #region File and Folder Icons

        /// <summary>
        /// Clears only the theme and icon caches. resourcesDir and the templates, designs,
        /// automator and scripts caches keep their values.
        /// </summary>
        public static void ResetResourcesDirs()
        {
            themeResourcesDir = null;
            _customFileIconsDir = null;
            _customFolderIconsDir = null;
        }

        /// <summary>
        /// An empty string means no custom file icons: either the FileIconsTheme setting is empty
        /// or Resources\FileIcons\&lt;theme&gt; does not exist. Only an existing folder is cached,
        /// so a missing one is checked again on every call.
        /// </summary>
        public static string GetCustomFileIconsDir()
        {
            if (string.IsNullOrEmpty(_customFileIconsDir))
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.FileIconsTheme))
                {
                    return string.Empty; // we don't load the icons as the user selected to use default theme for icons
                }

                string customFileIconsDir = from::Path.Combine(GetResourcesDir(), "FileIcons",
                    Properties.Settings.Default.FileIconsTheme);

                if (!cHelperFiles.DirectoryExists(customFileIconsDir))
                {
                    return string.Empty; // the user selected an icon theme in settings, but it has no icons and thus we don't create the folder;
                }

                _customFileIconsDir = customFileIconsDir;
            }
            return _customFileIconsDir;
        }

        /// <summary>
        /// Reads FolderIcons under the current theme folder. GetThemeResourcesDir creates the theme
        /// folder itself but never FolderIcons. When FolderIcons is absent, empty is returned and
        /// nothing is cached.
        /// </summary>
        public static string GetCustomFolderIconsForThemeDir()
        {
            if (string.IsNullOrEmpty(_customFolderIconsDir))
            {
                // String.Empty means we don't want to use any custom icons
                string themeResource = GetThemeResourcesDir();

                if (themeResource == string.Empty)
                {
                    return string.Empty; // we don't load the icons as the user selected to use default theme for icons
                }

                string customFolderIconsDir = from::Path.Combine(themeResource, "FolderIcons");

                if (!cHelperFiles.DirectoryExists(customFolderIconsDir))
                {
                    return string.Empty; // the user selected an icon theme in settings, but it has no icons and thus we don't create the folder;
                }

                _customFolderIconsDir = customFolderIconsDir;
            }
            return _customFolderIconsDir;
        }

        /// <summary>
        /// Not cached. Resources\FolderIcons\&lt;theme&gt; is checked on each call, and empty is
        /// returned when it is absent.
        /// </summary>
        public static string GetFolderIconsDirForTheme(string theme)
        {
            // String.Empty means we don't want to use any custom icons
            string resourcesDir = GetResourcesDir();

            if (resourcesDir == string.Empty)
            {
                return string.Empty; // we don't load the icons as the user selected to use default theme for icons
            }

            string folderIconsPath = from::Path.Combine(resourcesDir, "FolderIcons", theme);

            if (!cHelperFiles.DirectoryExists(folderIconsPath))
            {
                return string.Empty; // the user selected an icon theme in settings, but it has no icons and thus we don't create the folder;
            }

            return folderIconsPath;
        }

        /// <summary>
        /// Returns the file icon scaled to 16 device-independent pixels. For example, PixelsPerDip
        /// 1.5 gives size 24, read from or written to FileIcons\&lt;theme&gt;\24\&lt;name&gt;.png.
        /// On the first request for a size, the original PNG is resized, saved and returned. If any
        /// step throws, IconsManager.RemoveIcon is called for the name and the unscaled original is
        /// loaded instead.
        /// </summary>
        public static ImageSource GetSmallerFileIconOrResizeAndGetIt(string filename)
        {
            string appTheme = from::Path.Combine(GetCustomFileIconsDir(), filename + ".png");

            try
            {
                var rootPath = GetCustomFileIconsDir();

                // The cast truncates: PixelsPerDip 1.1 gives 17.6, stored as 17.
                int matchSize = (int)(MainSettings.Instance.PixelsPerDip * 16);

                string setsize = from::Path.Combine(rootPath, matchSize.ToString());
                string newUri = from::Path.Combine(setsize, filename + ".png");

                // The theme for the size already exists, we just need to return the icon! 
                if (cHelperFiles.FileExists(newUri))
                {
                    return ImageHelper.PngToImageSource(newUri, true);
                }

                // brand new folder encoding day!
                if (!cHelperFiles.DirectoryExists(setsize))
                {
                    from::Directory.CreateDirectory(setsize);
                }

                // FileMode.Create overwrites any file already at that path.
                using (var fileStream = new System.IO.FileStream(newUri,
                    System.IO.FileMode.Create))
                {

                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Interlace = PngInterlaceOption.Off;
                    var source = ImageHelper.Resize(appTheme, matchSize);
                    encoder.Frames.Add(BitmapFrame.Create(source));
                    encoder.Save(fileStream);

                    //finally returning
                    return source;
                }
            }
            catch
            {
                IconsManager.RemoveIcon(filename);
            }
            // Just return the icon as it is to not break from errors
            return ImageHelper.PngToImageSource(appTheme, true);
        }

        /// <summary>
        /// Returns the size subfolder of the theme's folder icons, creating and filling it when
        /// absent. When resizing fails it returns the unscaled folder, and it returns empty when
        /// the theme has no folder. Only the subfolder's existence is checked, not its contents.
        /// </summary>
        public static string GetCommonFolderIconsDirInCorrectSize(string theme)
        {
            var commonIconsPath = GetFolderIconsDirForTheme(theme);

            if (string.IsNullOrEmpty(commonIconsPath))
            {
                return string.Empty;
            }

            int matchSize = (int)(MainSettings.Instance.PixelsPerDip * 16);

            string setsize = from::Path.Combine(commonIconsPath, matchSize.ToString());

            if (!cHelperFiles.DirectoryExists(setsize))
            {
                if (!CreteFolderAndResizeAllIconsIntoIt(commonIconsPath, matchSize))
                {
                    // Just leave
                    return commonIconsPath;
                }
            }

            return setsize;
        }

        /// <summary>
        /// Writes a resized copy of each top-level PNG except Thumbnail.png into dir\size. The
        /// first error stops the loop, is logged, and makes the method return false, leaving files
        /// already written in place. The finally block logs the count and elapsed time in both
        /// outcomes.
        /// </summary>
        private static bool CreteFolderAndResizeAllIconsIntoIt(string dir, int size)
        {
            //Measure
            Stopwatch sw = new Stopwatch();
            sw.Start();

            int iconsCount = 0;

            try
            {
                string setsize = Path.Combine(dir, size.ToString());

                from::Directory.CreateDirectory(setsize);

                var pngfiles = from::Directory.GetFiles(dir, "*.png").ToList();
                foreach (var path in pngfiles)
                {
                    string filename = Path.GetFileName(path);

                    // We don't need the thumbnail in this case
                    // And moreover, we sure don't want to have it in any other
                    // folder but "16"
                    if (filename == "Thumbnail.png") continue;

                    string newUri = Path.Combine(setsize, filename);
                    using (var fileStream = new System.IO.FileStream(newUri,
                       System.IO.FileMode.Create))
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Interlace = PngInterlaceOption.Off;
                        encoder.Frames.Add(BitmapFrame.Create(ImageHelper.Resize(path, size)));
                        encoder.Save(fileStream);
                    }

                    iconsCount++;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                sw.Stop();
                Log.Information($"Resizing {iconsCount} icons completed in {sw.ElapsedMilliseconds} ms");
            }

            return false;
        }

        public static string GetCommonMenuIconsDir(string theme)
        {
            // Fills MenuIcons through EnsureResourcesDir, then returns the theme subfolder, or
            // empty when it is missing.
            var commonIconsPath = EnsureResourcesDir("MenuIcons");

            string CorrectedPath = Path.Combine(commonIconsPath, theme);

            if (!cHelperFiles.DirectoryExists(CorrectedPath))
            {
                return string.Empty;
            }
            return CorrectedPath;
        }

        /// <summary>
        /// Lookup order: &lt;winName&gt;.ico in ProgramIcons (skipped when winName is null), then
        /// MainIcon.ico, then the executable path for every release except StoreFree. StoreFree
        /// reports the missing icon and returns null.
        /// </summary>
        public static string GetMainIcon(string winName)
        {
            var value = EnsureResourcesDir("ProgramIcons");


            if (winName != null)
            {
                // Window-specific icon goes first
                string menuIconPath = Path.Combine(value, $"{winName}.ico");
                if (cHelperFiles.FileExists(menuIconPath))
                {
                    return menuIconPath;
                }
            }

            var iconPath = Path.Combine(value, "MainIcon.ico");


            if (cHelperFiles.FileExists(iconPath))
            {
                return iconPath;
            }

            // Fallback for when resources don't exist
            if (MainSettings.Instance.ProgramRelease != ProgramReleases.StoreFree)
            {
                return System.IO.Path.Combine(ProgramDir, "melratra.exe");
            }

            Telemetry.TrackException(new Exception(iconPath + " doesn't exist"));

            return null;
        }

        #endregion File and Folder Icons

        #region File Automator and Scripts

        public static string FileAutomatorDir
        {
            get
            {
                if (string.IsNullOrEmpty(_fileAutomatorDir))
                {
                    // Filled through EnsureResourcesDir on the first read and cached afterwards.
                    // ScriptsDir below follows the same pattern.
                    _fileAutomatorDir = EnsureResourcesDir("FileAutomator");
                }
                return _fileAutomatorDir;
            }
        }

        public static string ScriptsDir
        {
            get
            {
                if (string.IsNullOrEmpty(_scriptsDir))
                {
                    _scriptsDir = EnsureResourcesDir("Scripts");
                }
                return _scriptsDir;
            }
        }

        #endregion File Automator and Scripts
        /// <summary>
        /// Set when the class is first initialized, from the entry assembly's location. Every
        /// install-side path in this class builds on it.
        /// </summary>
        public static String ProgramDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

        /// <summary>
        /// The first character of the system folder path, for example C for C:\Windows\System32.
        /// DoNotVerify skips checking that the folder exists.
        /// </summary>
        public static String OsDriveLetter = Environment.GetFolderPath(Environment.SpecialFolder.System, Environment.SpecialFolderOption.DoNotVerify).Substring(0, 1);
    }
}
