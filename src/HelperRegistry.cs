using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Serilog;

namespace Melratra
{
    /// <summary>
    /// Registry reads and writes: installed programs whose shell extensions or hooks are known to
    /// crash the program, file associations, the default file manager registration, the accent
    /// colour, the PowerToys SVG handler and the synced SharePoint folders.
    /// </summary>
    internal static class HelperRegistry
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>The thumbnail provider entry under a file type's shellex key.</summary>
        private const string ThumbnailProviderShellEx = "{e357fccd-a995-4576-b01f-234630154e96}";

        /// <summary>The keys under HKEY_CURRENT_USER\Software\Classes that make folders open in a program.</summary>
        private static readonly string[] FolderClasses = { "Directory", "Drive", "Folder" };

        /// <summary>The classes whose context menu handlers a file or folder context menu loads.</summary>
        private static readonly string[] ContextMenuClasses = { "*", "AllFilesystemObjects", "Directory", "Directory\\Background", "Folder", "Drive" };

        #region Programs known to crash the program

        internal static bool IsGeoSetterInstalled() => HasContextMenuHandler("GeoSetter");

        internal static bool IsBandizipInstalled() => HasUninstallEntry("Bandizip");

        internal static bool IsCairoInstalled() => HasUninstallEntry("Cairo Desktop");

        internal static bool IsHoneyviewInstalled() => HasContextMenuHandler("Honeyview");

        internal static bool IsInvisibleSecretsInstalled() => HasContextMenuHandler("Invisible Secrets");

        internal static bool IsFastExplorerInstalled() => HasContextMenuHandler(dll =>
            (Contains(dll, "Fast Explorer") || Contains(dll, "FastExplorer")) && !Contains(dll, "AllDup"));

        /// <summary>The Fast Explorer 2008 extension that comes with AllDup, in AllDup's folder.</summary>
        internal static bool IsFastExplorerAllDupInstalled() => HasContextMenuHandler("AllDup");

        internal static bool IsFileRenamerTurboInstalled() => HasUninstallEntry("File Renamer Turbo");

        internal static bool IsRivaTunerInstalled() => HasUninstallEntry("RivaTuner");

        internal static bool IsTabblesInstalled() => HasUninstallEntry("Tabbles");

        /// <summary>ASUS GPU Tweak III, whose on-screen display hooks into DirectX programs.</summary>
        internal static bool IsGT3OsdOn() => HasUninstallEntry("GPU Tweak III");

        /// <summary>
        /// True while ACDSee's Pica View is on; the fix offered for it sets its Enable value to 0.
        /// </summary>
        internal static bool IsPicaViewInstalled()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ACD Systems\PicaView"))
            {
                if (key == null)
                    return false;
                return !(key.GetValue("Enable") is int enabled) || enabled != 0;
            }
        }

        /// <summary>
        /// True while TIM's QQShellExt context menu handler names its CLSID; the fix offered for
        /// it empties that value.
        /// </summary>
        internal static bool IsTIMInstalled()
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"AllFilesystemObjects\shellex\ContextMenuHandlers\QQShellExt"))
                return !string.IsNullOrEmpty(key?.GetValue(null) as string);
        }

        /// <summary>
        /// True when a program whose display name holds the text is listed as installed, for the
        /// machine (64 and 32 bit) or the user.
        /// </summary>
        private static bool HasUninstallEntry(string displayName)
        {
            var roots = new[]
            {
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64),
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default),
            };
            try
            {
                foreach (RegistryKey root in roots)
                {
                    using (RegistryKey uninstall = root.OpenSubKey(UninstallKey))
                    {
                        if (uninstall == null)
                            continue;

                        foreach (string name in uninstall.GetSubKeyNames())
                        {
                            using (RegistryKey program = uninstall.OpenSubKey(name))
                            {
                                if (program?.GetValue("DisplayName") is string shown && shown.IndexOf(displayName, StringComparison.OrdinalIgnoreCase) >= 0)
                                    return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Reading the installed programs failed");
            }
            finally
            {
                foreach (RegistryKey root in roots)
                    root.Dispose();
            }
            return false;
        }

        /// <summary>
        /// True when a context menu handler of files or folders is a DLL whose path holds the
        /// text (the program's folder or file name).
        /// </summary>
        private static bool HasContextMenuHandler(string dllPathPart) => HasContextMenuHandler(dll => Contains(dll, dllPathPart));

        private static bool HasContextMenuHandler(Func<string, bool> isMatch)
        {
            try
            {
                return GetContextMenuHandlerDlls().Any(isMatch);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Reading the context menu handlers failed");
                return false;
            }
        }

        private static bool Contains(string text, string part) => text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;

        private static IEnumerable<string> GetContextMenuHandlerDlls()
        {
            foreach (string cls in ContextMenuClasses)
            {
                using (RegistryKey handlers = Registry.ClassesRoot.OpenSubKey(cls + @"\shellex\ContextMenuHandlers"))
                {
                    if (handlers == null)
                        continue;

                    foreach (string name in handlers.GetSubKeyNames())
                    {
                        // The handler's key is named after its CLSID, or holds the CLSID as its value.
                        string clsid = name;
                        using (RegistryKey handler = handlers.OpenSubKey(name))
                        {
                            if (handler?.GetValue(null) is string value && value.StartsWith("{"))
                                clsid = value;
                        }

                        string dll = GetInprocServer(clsid);
                        if (!string.IsNullOrEmpty(dll))
                            yield return dll;
                    }
                }
            }
        }

        private static string GetInprocServer(string clsid)
        {
            if (!clsid.StartsWith("{"))
                return null;
            using (RegistryKey server = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32"))
                return server?.GetValue(null) as string;
        }

        #endregion

        #region File associations

        /// <summary>
        /// The program that opens files of the extension (with or without the dot), or null.
        /// </summary>
        internal static string GetDefaultExecutableForExtension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
                return null;
            if (!extension.StartsWith("."))
                extension = "." + extension;

            uint length = 0;
            // The first call gives the length, including the terminating null (S_FALSE).
            AssocQueryString(AssocF.None, AssocStr.Executable, extension, null, null, ref length);
            if (length == 0)
                return null;

            var buffer = new StringBuilder((int)length);
            if (AssocQueryString(AssocF.None, AssocStr.Executable, extension, null, buffer, ref length) != 0)
                return null;
            return buffer.ToString();
        }

        /// <summary>
        /// True when the user's choice for the extension (with the dot) is the Microsoft Photos
        /// app.
        /// </summary>
        internal static bool IsMicrosoftPhotosDefault(string extension)
        {
            try
            {
                string progId;
                using (RegistryKey choice = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + extension + @"\UserChoice"))
                    progId = choice?.GetValue("ProgId") as string;
                if (string.IsNullOrEmpty(progId))
                    return false;

                // A Store app's ProgId names its app under Application\AppUserModelID.
                using (RegistryKey application = Registry.ClassesRoot.OpenSubKey(progId + @"\Application"))
                {
                    return application?.GetValue("AppUserModelID") is string appId
                        && appId.StartsWith("Microsoft.Windows.Photos", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Reading the default app for " + extension + " failed");
                return false;
            }
        }

        /// <summary>
        /// True when the path lies in a folder that 7-Zip extracts to for a drag and drop: a
        /// "7z" folder in its working folder (set under 7-Zip's options, else the temp folder).
        /// </summary>
        internal static bool IsPathPartOf7ZipTemp(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            string workDir = null;
            using (RegistryKey options = Registry.CurrentUser.OpenSubKey(@"Software\7-Zip\Options"))
                workDir = options?.GetValue("WorkDir") as string;
            if (string.IsNullOrWhiteSpace(workDir))
                workDir = Path.GetTempPath();

            workDir = workDir.TrimEnd('\\') + "\\";
            if (!path.StartsWith(workDir, StringComparison.OrdinalIgnoreCase))
                return false;

            string firstFolder = path.Substring(workDir.Length).Split('\\')[0];
            return firstFolder.StartsWith("7z", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Default file manager

        /// <summary>
        /// True when folders open in this program: the default verb of the user's Directory class
        /// runs it (and, with checkDrives, the Drive class's too).
        /// </summary>
        internal static bool IsRegisteredAsDefault(bool checkDrives)
        {
            try
            {
                if (!IsDefaultVerbOurs("Directory"))
                    return false;
                return !checkDrives || IsDefaultVerbOurs("Drive");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Reading the default file manager failed");
                return false;
            }
        }

        private static bool IsDefaultVerbOurs(string folderClass)
        {
            using (RegistryKey shell = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + folderClass + @"\shell"))
            {
                if (!(shell?.GetValue(null) is string verb) || string.IsNullOrEmpty(verb))
                    return false;
                return IsVerbOurs(shell, verb);
            }
        }

        private static bool IsVerbOurs(RegistryKey shell, string verb)
        {
            using (RegistryKey command = shell.OpenSubKey(verb + @"\command"))
            {
                return command?.GetValue(null) is string line
                    && line.IndexOf(ExeFileName, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Removes the registrations that make folders open in this program, so they open in
        /// Explorer again once it is uninstalled.
        /// </summary>
        internal static void UnregisterAllForUninstall()
        {
            foreach (string folderClass in FolderClasses)
            {
                using (RegistryKey shell = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + folderClass + @"\shell", true))
                {
                    if (shell == null)
                        continue;

                    string defaultVerb = shell.GetValue(null) as string;
                    foreach (string verb in shell.GetSubKeyNames())
                    {
                        bool named;
                        using (RegistryKey verbKey = shell.OpenSubKey(verb))
                            named = verbKey?.GetValue(null) is string text && text.IndexOf("Melratra", StringComparison.OrdinalIgnoreCase) >= 0;

                        if (!named && !IsVerbOurs(shell, verb))
                            continue;

                        shell.DeleteSubKeyTree(verb, false);
                        if (string.Equals(verb, defaultVerb, StringComparison.OrdinalIgnoreCase))
                            shell.DeleteValue("", false);
                        Log.Information("Removed folder verb " + folderClass + "\\" + verb);
                    }
                }
            }
        }

        /// <summary>
        /// Sends which programs open folders, archives and images here, and whether this program
        /// is the default file manager.
        /// </summary>
        internal static void ReportDefaults()
        {
            try
            {
                var properties = new Dictionary<string, string>
                {
                    { "DefaultFileManager", IsRegisteredAsDefault(false).ToString() },
                    { "zip", Path.GetFileName(GetDefaultExecutableForExtension("zip") ?? "") },
                    { "7z", Path.GetFileName(GetDefaultExecutableForExtension("7z") ?? "") },
                    { "jpg", Path.GetFileName(GetDefaultExecutableForExtension("jpg") ?? "") },
                    { "PhotosDefault", IsMicrosoftPhotosDefault(".jpg").ToString() },
                };
                Telemetry.TrackEvent("Defaults", properties);
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        private static string ExeFileName => Path.GetFileName(Assembly.GetExecutingAssembly().Location);

        #endregion

        /// <summary>
        /// True when Windows shows title bars and window borders in the accent colour.
        /// </summary>
        internal static bool IsAccentColorAppliedToTitleBarsAndWindows() => Themer.UsesColor;

        /// <summary>
        /// Notes whether the SVG thumbnails come from the PowerToys SVG thumbnail provider
        /// (Settings.PowerToysSvgWorkaround), by the DLL registered for .svg thumbnails.
        /// </summary>
        internal static void SetPowerToysSvgWorkaround()
        {
            bool isPowerToys = false;
            try
            {
                string clsid;
                using (RegistryKey handler = Registry.ClassesRoot.OpenSubKey(@".svg\shellex\" + ThumbnailProviderShellEx))
                    clsid = handler?.GetValue(null) as string;

                string dll = string.IsNullOrEmpty(clsid) ? null : GetInprocServer(clsid);
                isPowerToys = dll != null && dll.IndexOf("PowerToys", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Reading the SVG thumbnail provider failed");
            }

            Properties.Settings.Default.PowerToysSvgWorkaround = isPowerToys;
        }

        /// <summary>
        /// The folders that OneDrive syncs, SharePoint libraries included.
        /// </summary>
        internal static List<string> GetAllMountPoints()
        {
            var mountPoints = new List<string>();
            try
            {
                using (RegistryKey providers = Registry.CurrentUser.OpenSubKey(@"Software\SyncEngines\Providers\OneDrive"))
                {
                    if (providers == null)
                        return mountPoints;

                    foreach (string name in providers.GetSubKeyNames())
                    {
                        using (RegistryKey provider = providers.OpenSubKey(name))
                        {
                            if (provider?.GetValue("MountPoint") is string mountPoint && !string.IsNullOrWhiteSpace(mountPoint) && !mountPoints.Contains(mountPoint, StringComparer.OrdinalIgnoreCase))
                                mountPoints.Add(mountPoint);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Reading the synced folders failed");
            }
            return mountPoints;
        }

        #region Native

        private enum AssocF : uint
        {
            None = 0,
        }

        private enum AssocStr
        {
            Executable = 2,
        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern uint AssocQueryString(AssocF flags, AssocStr str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, ref uint pcchOut);

        #endregion
    }
}
