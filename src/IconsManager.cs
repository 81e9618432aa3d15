/*
 * Keeps process-wide caches of icon images for files, folders and context-menu entries. The images
 * come from the selected theme directories on disk, from embedded pack resources and from system
 * icon extraction. ResetAndPopulateAllIconsFromTheme empties every cache through ClearAllIcons,
 * then refills the folder icons, the extension-to-file index, the default folder icon and the menu
 * icons, and the getters read from these dictionaries afterwards. File icons load lazily:
 * PopulateFileIconsPathCache only maps extensions to PNG file names, and GetImageForExtension
 * decodes a file the first time any of its extensions is requested. All state is static and held
 * in concurrent dictionaries, so every caller shares one set of caches until the next reset.
 */
using Alphaleonis.Win32.Filesystem;
using ModernWpf;
using Melratra.Helpers;
using Melratra.Properties;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace Melratra
{
    internal static class IconsManager
    {
        /// <summary>
        /// Maps one extension to the PNG file name (without ".png") that covers it, for example
        /// "jpeg" to "jpg,jpeg".
        /// </summary>
        private static ConcurrentDictionary<string, string> IconCollectionExtName = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Maps each PNG file name to every extension split from it, so a loaded image can be
        /// stored under all of them at once.
        /// </summary>
        private static ConcurrentDictionary<string, string[]> IconCollectionFileNameAllExts = new ConcurrentDictionary<string, string[]>();
        /// <summary>
        /// Images that have already been loaded, keyed by extension, plus the special keys "[DIR]",
        /// "2do" and "2dx".
        /// </summary>
        private static ConcurrentDictionary<string, ImageSource> IconCollection = new ConcurrentDictionary<string, ImageSource>();
        public static ImageSource FolderIconDefault = null;
        /// <summary>
        /// Folder images keyed by folder name or localized folder name, or by the special keys
        /// "%RecycleBin%" and "[network]", or by "" for the generic folder.
        /// </summary>
        private static ConcurrentDictionary<string, ImageSource> FolderIconCollection = new ConcurrentDictionary<string, ImageSource>();
        /// <summary>
        /// Menu images keyed by verb or item name, filled from the PNG names in the menu icon
        /// directory.
        /// </summary>
        private static ConcurrentDictionary<string, ImageSource> MenuIconCollection = new ConcurrentDictionary<string, ImageSource>();
        internal static bool _cacheIcons = true;
        /// <summary>
        /// The only shown use of this set is emptying it in ClearAllIcons.
        /// </summary>
        public static ConcurrentDictionary<string, bool> IconBlacklist = new ConcurrentDictionary<string, bool>();

        /// <summary>
        /// Removes only the extension's entry in the file index. An image already loaded into
        /// IconCollection for that extension is still returned by GetImageForExtension.
        /// </summary>
        internal static void RemoveIcon(string ext)
        {
            IconCollectionExtName.TryRemove(ext, out _);
        }

        /// <summary>
        /// An empty theme string selects Windows-style icons, built from shell32.dll, embedded
        /// images and system icons. Any other value loads the theme's PNG folder icons and file
        /// icons. Both paths then settle FolderIconDefault and ShowIconOverlays and load the menu
        /// icons.
        /// </summary>
        public static void ResetAndPopulateAllIconsFromTheme(string lightOrDarkTheme)
        {
            ClearAllIcons();
            if (lightOrDarkTheme == "")
            {
                try
                {
                    // The result is stored under "%RecycleBin%", the same key that theme files
                    // named RecycleBin are renamed to.
                    BitmapImage recycleBin = IconUtilities.ExtractIconByIndex(31, "shell32.dll", true);
                    // A null result is turned into an exception so that the catch block below
                    // supplies the embedded image instead.
                    if (recycleBin == null) throw new Exception();
                    FolderIconCollection.TryAdd("%RecycleBin%", recycleBin);
                }
                catch
                {
                    // Fallback if shell32.dll isn't found
                    var recycleBin = new BitmapImage();
                    recycleBin.BeginInit();
                    recycleBin.UriSource = new Uri("pack://application:,,,/Melratra;component/Images/recyclebindual.png", UriKind.Absolute);
                    recycleBin.CacheOption = BitmapCacheOption.OnLoad;
                    recycleBin.EndInit();
                    // Freezing makes the bitmap immutable, so WPF lets it be shared across threads
                    // and reused from the cache.
                    recycleBin.Freeze();
                    FolderIconCollection.TryAdd("%RecycleBin%", recycleBin);
                }

                var network = new BitmapImage();
                network.BeginInit();
                network.UriSource = new Uri("pack://application:,,,/Melratra;component/Images/networkicon.png", UriKind.Absolute);
                network.CacheOption = BitmapCacheOption.OnLoad;
                network.EndInit();
                network.Freeze();
                FolderIconCollection.TryAdd("[network]", network);

                var genericFolder = SystemIconsHelper.GetSystemIcon(15, false);
                // The generic icon is added only when the call returns one, so a lookup of "" can
                // otherwise return null.
                if (genericFolder != null) FolderIconCollection.TryAdd("", genericFolder);
            }
            else
            {
                // Custom folder icons are loaded first; TryAdd never overwrites, so they win over
                // common icons that have the same name.
                PopulateFolderIconCollection(ResourcesHelper.GetCustomFolderIconsForThemeDir());
                PopulateFolderIconCollection(ResourcesHelper.GetCommonFolderIconsDirInCorrectSize(lightOrDarkTheme));
                // Filling the extension index first lets GetImageForExtension find a theme PNG
                // named "[DIR]" and use it as the default folder icon.
                PopulateFileIconsPathCache();
                FolderIconDefault = GetImageForExtension("[DIR]");
            }
            // Reached when the theme supplied no "[DIR]" icon or the Windows-style branch ran; the
            // user's MainFolderIcon setting picks a replacement.
            if (FolderIconDefault == null)
            {
                if(String.IsNullOrEmpty(Settings.Default.MainFolderIcon))
                {
                    // With the generic shell folder icon, overlays are turned on.
                    BitmapImage folderBitmapImage = cIcon2.GetGenericFolderIconAsBitmapSource(Shell32.FileAttributes.SmallIcon);
                    FolderIconDefault = folderBitmapImage;
                    MainSettings.Instance.ShowIconOverlays = true;
                }
                else
                {
                    var folderIconPath = Path.Combine(ResourcesHelper.GetResourcesDir(), "MainFolderIcon", Settings.Default.MainFolderIcon + ".png");
                    if (cHelperFiles.FileExists(folderIconPath))
                    {
                        try
                        {
                            // The icon is scaled to 16 DIPs in device pixels, for example
                            // PixelsPerDip 1.5 gives 24 px.
                            FolderIconDefault = ImageHelper.Resize(folderIconPath, (int)(MainSettings.Instance.PixelsPerDip * 16));
                            MainSettings.Instance.ShowIconOverlays = false;
                        }
                        catch(Exception ex)
                        {
                            MyEventAggregator.LogException("Couldn't load custom folder icon");
                            Telemetry.TrackException(ex);
                            MainSettings.Instance.ShowIconOverlays = true;
                        }
                    }
                    else
                    {
                        MainSettings.Instance.ShowIconOverlays = true;
                    }
                }
            }
            else
            {
                // A theme or custom default folder icon was found, so overlays stay off.
                MainSettings.Instance.ShowIconOverlays = false;
            }

            // TryAdd keeps any "[DIR]" image already loaded from the theme through
            // GetImageForExtension.
            IconCollection.TryAdd("[DIR]", FolderIconDefault);
            // In the Windows-style branch this is the first call that fills the extension index;
            // in the theme branch TryAdd leaves the existing entries as they are.
            PopulateFileIconsPathCache();
            
            // put some extra stuff in

            try 
            {
                // Both built-in images are added only if the theme did not supply "2do". A failure
                // is swallowed and only leaves these keys missing.
                if (!IconCollection.ContainsKey("2do"))
                {
                    BitmapImage twodoBitmapImage = ImageHelper.Resize(new Uri("pack://application:,,,/Melratra;component/Images/2do.png", UriKind.Absolute), (int)(MainSettings.Instance.PixelsPerDip * 16));
                    IconCollection.TryAdd("2do", twodoBitmapImage);
                    BitmapImage twodxBitmapImage = ImageHelper.Resize(new Uri("pack://application:,,,/Melratra;component/Images/2dx.png", UriKind.Absolute), (int)(MainSettings.Instance.PixelsPerDip * 16));
                    IconCollection.TryAdd("2dx", twodxBitmapImage);
                }
            } catch {};

            // A dark application theme loads icons from the "light" menu directory, and a light
            // theme loads them from "dark".
            if (ThemeManager.Current.ApplicationTheme == ApplicationTheme.Dark)
            {
                PopulateMenuIconCollection(ResourcesHelper.GetCommonMenuIconsDir("light"));
            } 
            else
            {
                PopulateMenuIconCollection(ResourcesHelper.GetCommonMenuIconsDir("dark"));
            }
        }

        /// <summary>
        /// Queued STA icon tasks are cleared before the caches are emptied. Afterwards every getter
        /// returns null until the caches are populated again.
        /// </summary>
        public static void ClearAllIcons()
        {
            FactorySTA.MyStaIcon.ClearTasks();
            ResourcesHelper.ResetResourcesDirs();
            IconCollectionExtName.Clear();
            IconCollectionFileNameAllExts.Clear();
            IconCollection.Clear();
            IconBlacklist.Clear();
            FolderIconDefault = null;
            FolderIconCollection.Clear();
            MenuIconCollection.Clear();
        }

        /// <summary>
        /// Looks in the loaded images first. On a miss, and only when the index has entries, it
        /// finds the PNG that covers the extension, loads it once and stores it under every
        /// extension in that file name. For example, a file "jpg,jpeg.png" requested as "jpeg" is
        /// stored under "jpg" and "jpeg", so a later "jpg" request is a direct hit. When the index
        /// is empty, the out value of the failed TryGetValue, null, is returned.
        /// </summary>
        public static ImageSource GetImageForExtension(string ext)
        {
            bool ok = IconCollection.TryGetValue(ext, out ImageSource bitmapImage);
            if (!ok && IconCollectionExtName.Count > 0)
            {
                // This file type doesn't have anything defined in the "common extensions"
                // Check if we have an useful extension that we can extrapolate a good icon from
                if (!IconCollectionExtName.TryGetValue(ext, out string iconFile)) return null;
                ImageSource im = ResourcesHelper.GetSmallerFileIconOrResizeAndGetIt(iconFile);
                // Both index dictionaries are filled together in PopulateFileIconsPathCache, so a
                // file name found in the first one is expected to be present in this one too.
                IconCollectionFileNameAllExts.TryGetValue(iconFile, out string[] allExts);
                for (int i = 0; i < allExts.Length; i++)
                {
                    IconCollection.TryAdd(allExts[i], im);
                }
                return im;
            }
            else
            {
                return bitmapImage;
            }
        }

        /// <summary>
        /// An image already stored under the same key is kept; the new one is ignored.
        /// </summary>
        public static void StoreIcon(string type, ImageSource icon)
        {
            IconCollection.TryAdd(type, icon);
        }

        /// <summary>
        /// Loads each PNG in the directory under its file name. A name containing "+" has trailing
        /// plus signs trimmed and replaces any existing entry, so "open+.png" overrides "open.png"
        /// whatever the file order. Other names are added only when the key is absent. An exception
        /// stops the loop, and the entries loaded so far remain.
        /// </summary>
        private static void PopulateMenuIconCollection(string dir)
        {
            if (dir == string.Empty || !cHelperFiles.DirectoryExists(dir))
            {
                return;
            }

            try
            {
                var fileList = Directory.GetFiles(dir, "*.png").ToList();

                foreach (string file in fileList)
                {
                    string key = Path.GetFileNameWithoutExtension(file);
                    if (key.Contains("+"))
                    {
                        string verb = key.TrimEnd('+');
                        if (MenuIconCollection.ContainsKey(verb))
                        {
                            MenuIconCollection.TryRemove(verb, out _);
                        }
                        MenuIconCollection.TryAdd(verb, ImageHelper.PngToImageSource(file, true));
                    }
                    else
                    {
                        if (!MenuIconCollection.ContainsKey(key))
                        {
                            MenuIconCollection.TryAdd(key, ImageHelper.PngToImageSource(file, true));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error populating Menu icons collection ");
                MyEventAggregator.LogException("Error Menu folder icons collection; One or more icon files is not valid.");
            }
        }

        /// <summary>
        /// Tries an exact verb match, then an exact name match, then the first key that the name
        /// starts with. ConcurrentDictionary has no defined enumeration order, so when several keys
        /// are prefixes of the name, which one matches is not fixed.
        /// </summary>
        private static ImageSource GetImageForMenuItem(string verb, string name)
        {
            if (!string.IsNullOrEmpty(verb))
            {
                if (MenuIconCollection.TryGetValue(verb, out ImageSource iconSourceFromVerb))
                    return iconSourceFromVerb;
            }

            if (!string.IsNullOrEmpty(name))
            {
                if (MenuIconCollection.TryGetValue(name, out ImageSource iconSourceFromName))
                    return iconSourceFromName;

                foreach (var kvp in MenuIconCollection)
                {
                    if (name.StartsWith(kvp.Key))
                        return kvp.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// The image is shown at a fixed 16 by 16 DIPs with low-quality scaling; the result is null
        /// when no menu icon matches.
        /// </summary>
        internal static Image GetMenuItemIconAsImage(string verb, string name = null)
        {
            ImageSource imgSource = GetImageForMenuItem(verb, name);
            if (imgSource != null)
            {
                var image = new Image
                {
                    Source = imgSource,
                    Width = 16,
                    Height = 16
                };
                image.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.LowQuality);
                return image;
            }
            return null;

        }

        /// <summary>
        /// The font is read from the application resources; the "as" cast yields null if that
        /// resource is missing or is not a FontFamily.
        /// </summary>
        internal static TextBlock GetUnicodeSymbolAsTextBlock(string symbol)
        {
            return new TextBlock()
            {
                FontFamily = System.Windows.Application.Current.Resources["SymbolThemeFontFamily"] as FontFamily,
                Text = symbol,
                FontSize = 32,
                Foreground = MainSettings.Instance.TextForegroundBrush
            };
        }

        /// <summary>
        /// A file that cannot be decoded is logged and produces null instead of an exception.
        /// </summary>
        internal static Image GetImagePathAsImageControl(string fullpath)
        {
            try
            {
                var image = new Image
                {
                    Source = ImageHelper.PngToImageSource(fullpath, true),
                    Width = 16,
                    Height = 16
                };
                image.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.LowQuality);
                return image;
            }
            catch (Exception ex)
            {
                MyEventAggregator.LogError2("Error loading image: " + fullpath, "");
                Log.Error(ex.Message + " when loading " + fullpath);
                return null;
            }
        }

        /// <summary>
        /// Lays the glyph out at its natural size, then renders it at 96 DPI into a square of 16
        /// times dpiScale pixels, for example 20 by 20 for dpiScale 1.25. Any part of the glyph
        /// beyond that square is clipped. Any failure returns null.
        /// </summary>
        internal static BitmapImage GetUnicodeSymbolAsBitmapImage(string symbol, double dpiScale)
        {
            try
            {
                var text = new TextBlock()
                {
                    FontFamily = System.Windows.Application.Current.Resources["SymbolThemeFontFamily"] as FontFamily,
                    Text = symbol,
                    FontSize = (16 * dpiScale),
                    Foreground = MainSettings.Instance.TextForegroundBrush
                };

                // Measure and arrange the text block
                text.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                text.Arrange(new System.Windows.Rect(0, 0, text.DesiredSize.Width, text.DesiredSize.Height));

                // Render the text block to a bitmap
                int toppness = (int)(16 * dpiScale);
                int widthness = (int)(16 * dpiScale);
                // The two sizes are computed the same way, so their order in the width and height
                // arguments gives the same square.
                RenderTargetBitmap renderBitmap = new RenderTargetBitmap(toppness, widthness, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                renderBitmap.Render(text);

                // Convert the bitmap to a BitmapImage
                var resultBitmapImage = new BitmapImage();
                // Encoding to PNG and decoding again turns the render target into a BitmapImage.
                // OnLoad reads the whole copied stream during EndInit.
                using (var memoryStream = new MemoryStream())
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                    encoder.Save(memoryStream);
                    resultBitmapImage.BeginInit();
                    resultBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    resultBitmapImage.StreamSource = new MemoryStream(memoryStream.ToArray());
                    resultBitmapImage.EndInit();
                }
                // Freezing lets the returned bitmap be used from threads other than the one that
                // created it.
                resultBitmapImage.Freeze();
                return resultBitmapImage;
            }
            catch (Exception) { } // If we can't fetch the glyph, return null
            return null;
        }

        /// <summary>
        /// Each PNG name becomes a folder key. "user" is replaced by the current account name and
        /// "Thumbnail" is skipped. When a localized name is known, the image is added under both
        /// names, and each key gets its own decode of the file. A failing file stops the loop and
        /// is logged.
        /// </summary>
        private static void PopulateFolderIconCollection(string dir)
        {
            if (dir == string.Empty || !cHelperFiles.DirectoryExists(dir))
            {
                return;
            }
            try
            {
                var fileList = Directory.GetFiles(dir, "*.png").ToList();

                foreach (string file in fileList)
                {
                    string key = Path.GetFileNameWithoutExtension(file);
                    if (key == "user")
                        key = Environment.UserName;
                    
                    if (key == "Thumbnail") // This is a folder thumbnail
                        continue;

                    string foundUs = cHelperFiles.GetKnownLocalizedFolderName(key);
                    if (!string.IsNullOrEmpty(foundUs))
                    {
                        // Add it both ways
                        FolderIconCollection.TryAdd(key, ImageHelper.PngToImageSource(file, true));
                        FolderIconCollection.TryAdd(foundUs, ImageHelper.PngToImageSource(file, true));
                    }
                    else
                    {
                        // Add it only in the way we know it
                        FolderIconCollection.TryAdd(key, ImageHelper.PngToImageSource(file, true));
                    }
                }
            } catch (Exception ex)
            {
                Log.Error(ex.Message);
                MyEventAggregator.LogException("Error populating folder icons collection; One or more icon files is not valid.");
            }
            // Runs after loading, even if loading failed partway. It is given the theme file name
            // RecycleBin and the key "%RecycleBin%" that the Windows-style branch uses.
            FolderIconCollection.RenameKey("RecycleBin", "%RecycleBin%");
        }

        /// <summary>
        /// Returns null for an unknown folder name.
        /// </summary>
        public static ImageSource GetImageForFolderName(string name)
        {
            bool found = FolderIconCollection.TryGetValue(name, out ImageSource img);
            return img;
        }

        /// <summary>
        /// Builds only the extension index from the theme's top-level PNGs; no image is decoded
        /// here. For example, "doc,docx.png" maps both "doc" and "docx" to "doc,docx". When two
        /// files list the same extension, the first one enumerated keeps it. An empty theme setting
        /// leaves the index empty.
        /// </summary>
        public static void PopulateFileIconsPathCache()
        {
            var currentFileIconTheme = Settings.Default.FileIconsTheme;
            if (String.IsNullOrWhiteSpace(currentFileIconTheme))
                return; // User probably doesn't want to show any icons at all

            string DirectoryToLookForIcons = Path.Combine(ResourcesHelper.GetResourcesDir(), "FileIcons", currentFileIconTheme);

            if (DirectoryToLookForIcons == string.Empty || !cHelperFiles.DirectoryExists(DirectoryToLookForIcons))
            {
                Log.Error("Could not find directory for File Icons: " + DirectoryToLookForIcons);
                MyEventAggregator.LogException("Could not find directory for File Icons: " + DirectoryToLookForIcons);
                return;
            }

            var fileList = Directory.GetFiles(DirectoryToLookForIcons, "*.png").ToList();
            foreach (string file in fileList)
            {
                string nameOfIconFile = Path.GetFileNameWithoutExtension(file);
                // Compared case-insensitively here, while PopulateFolderIconCollection matches
                // "Thumbnail" exactly.
                if (nameOfIconFile.ToLower() == "thumbnail")
                {
                    continue;
                }

                // Extensions separated by comma ",", to archive icon used by multiple extensions
                string[] allExtensionsIconCanUse = nameOfIconFile.Split(',');

                for (int i = 0; i < allExtensionsIconCanUse.Length; i++)
                {
                    IconCollectionExtName.TryAdd(allExtensionsIconCanUse[i], nameOfIconFile);
                }
                IconCollectionFileNameAllExts.TryAdd(nameOfIconFile, allExtensionsIconCanUse);
            }
        }

        /// <summary>
        /// Decodes every PNG of the current theme, including those in subdirectories, only to log
        /// the files that fail. The images themselves are discarded.
        /// </summary>
        internal static void VerifyAllPngIconsLoadingValidity()
        {
            var currentFileIconTheme = Settings.Default.FileIconsTheme;
            if (String.IsNullOrWhiteSpace(currentFileIconTheme))
                return;

            string DirectoryToLookForIcons = Path.Combine(ResourcesHelper.GetResourcesDir(), "FileIcons", currentFileIconTheme);

            if (DirectoryToLookForIcons == string.Empty || !cHelperFiles.DirectoryExists(DirectoryToLookForIcons))
            {
                Log.Error("Could not find directory for File Icons: " + DirectoryToLookForIcons);
                MyEventAggregator.LogException("Could not find directory for File Icons: " + DirectoryToLookForIcons);
                return;
            }

            var fileList = Directory.GetFiles(DirectoryToLookForIcons, "*.png", SearchOption.AllDirectories).ToList();
            foreach (string file in fileList)
            {
                try
                {
                    _ = ImageHelper.PngToImageSource(file, true);
                }
                catch (Exception ex)
                {
                    Log.Error("Couldn't load icon for " + file + " due to " + ex.Message);
                }
            }
            Log.Information("Parsed all icons");
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "EXE" or ".exe" returns false.
        /// </summary>
        private static string[] customIcons = { "exe", "bmp", "lnk", "msc", "url", "ico", "cur" }; 
        internal static bool IsOneOfCustomIcons(string extensionNoDot)
        {
            if (extensionNoDot == null) return false;

            return customIcons.Any(x => x.Equals(extensionNoDot));
        }

        /// <summary>
        /// An empty folder icon theme gives the embedded phone image. Otherwise a glyph is rendered
        /// at the current PixelsPerDip, which is null if rendering fails.
        /// </summary>
        internal static BitmapImage GetPhoneIcon()
        {
            // Different method based on current theme
            if (Settings.Default.FolderIconsTheme == "") // Windows style icon
            {
                var phone = new BitmapImage();
                phone.BeginInit();
                phone.UriSource = new Uri("pack://application:,,,/Melratra;component/Images/PhoneIcon.png", UriKind.Absolute);
                phone.CacheOption = BitmapCacheOption.OnLoad;
                phone.EndInit();
                phone.Freeze();
                return phone;
            }
            else
            {
                return GetUnicodeSymbolAsBitmapImage("\uE8EA", MainSettings.Instance.PixelsPerDip);
            }
        }
    }
}
