using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// The sidebar favorites: PathData entries in named groups (their Project), kept in the
    /// favorites file. The file is read when Instance is first used; from then on every change of
    /// PathCollection is written back. Changes to an entry itself (alias, group name) and batches
    /// made with notifications off are written by Save and FavoritesRefresh.
    /// </summary>
    class FavoritesSingleton
    {
        private static readonly Lazy<FavoritesSingleton> lazy =
            new Lazy<FavoritesSingleton>(() => new FavoritesSingleton());

        public static FavoritesSingleton Instance { get { return lazy.Value; } }

        /// <summary>
        /// Where Windows shows each linked phone as a folder (cloud placeholders, like OneDrive).
        /// </summary>
        public static readonly string CrossDevicePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), "CrossDevice");

        private FilesObservableCollection pathCol = new();
        private bool isLoaded = false;

        public FilesObservableCollection PathCollection { get => pathCol; }

        public FavoritesSingleton()
        {
            // Returns at the first await, so the collection can still be filling when Instance is
            // first read.
            LoadAsync();
        }

        private async Task LoadAsync()
        {
            if (cHelperFiles.FileExists(SettingsManager.FavoritesFileFullPath))
            {
                await SettingsManager.LoadFromFileAsync(SettingsManager.FavoritesFileFullPath, PathCollection);
            }

            // Saving starts only now, so an early change can't overwrite the file with a partial
            // list.
            isLoaded = true;
            PathCollection.CollectionChanged += (s, e) => Save();

            if (Properties.Settings.Default.AutoAddPhonesOnStartup)
            {
                AddPhones();
            }
        }

        /// <summary>
        /// Adds each phone folder under CrossDevicePath that is not yet a favorite, in the group
        /// "Phones". Removing one of them turns the setting off (PathListBox.RemovePath).
        /// </summary>
        private void AddPhones()
        {
            try
            {
                if (!cHelperFiles.DirectoryExists(CrossDevicePath))
                {
                    return;
                }

                foreach (var phonePath in System.IO.Directory.EnumerateDirectories(CrossDevicePath))
                {
                    if (!PathCollection.Any(x => x.FullPath.Equals(phonePath, StringComparison.OrdinalIgnoreCase)))
                    {
                        PathCollection.Add(new PathData(phonePath, "Phones", string.Empty, FSITypes.Folder));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not add phones to favorites");
            }
        }

        /// <summary>
        /// True for a phone's own folder, directly under CrossDevicePath.
        /// </summary>
        public static bool IsPathToPhoneRoot(string path)
        {
            return string.Equals(System.IO.Path.GetDirectoryName(path), CrossDevicePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the favorites file, with the per-session backup. Does nothing before the file is
        /// loaded.
        /// </summary>
        public void Save()
        {
            if (!isLoaded)
            {
                return;
            }

            _ = SettingsManager.SaveToFileAsync2(SettingsManager.FavoritesFileFullPath, PathCollection, true);
        }

        /// <summary>
        /// The group moves reorder PathCollection with notifications off, so no change reached the
        /// autosave: this writes the new order.
        /// </summary>
        public void FavoritesRefresh()
        {
            Save();
        }

        /// <summary>
        /// Favorites at oldPath, or inside it, follow a rename or move to newPath. Example: oldPath
        /// "C:\a", newPath "D:\a" turns "C:\a\b" into "D:\a\b". Runs on the UI thread, since the
        /// entries are shown there.
        /// </summary>
        public void UpdateFavPath(string oldPath, string newPath)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => UpdateFavPath(oldPath, newPath)));
                return;
            }

            string oldPrefix = oldPath.TrimEnd('\\') + "\\";
            string newPrefix = newPath.TrimEnd('\\') + "\\";
            bool changed = false;

            foreach (var item in PathCollection)
            {
                if (item.FullPath.Equals(oldPath, StringComparison.OrdinalIgnoreCase))
                {
                    item.FullPath = newPath;
                    changed = true;
                }
                else if (item.FullPath.StartsWith(oldPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    item.FullPath = newPrefix + item.FullPath.Substring(oldPrefix.Length);
                    changed = true;
                }
            }

            if (changed)
            {
                Save();
            }
        }
    }
}
