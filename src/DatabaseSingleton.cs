using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Melratra
{
    /// <summary>
    /// The colour tags of files and folders: a map from full path to tag number, kept in the tags
    /// file (SettingsManager.TagsFullPath). Paths compare without regard to case, as on Windows.
    /// Every change is written to the file, but only after LoadAsync has read it, so a failed or
    /// unfinished load never overwrites the tags on disk.
    /// </summary>
    class DatabaseSingleton
    {
        private static readonly Lazy<DatabaseSingleton> lazy =
            new Lazy<DatabaseSingleton>(() => new DatabaseSingleton());

        public static DatabaseSingleton Instance { get { return lazy.Value; } }

        private readonly ConcurrentDictionary<string, int> tags = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private volatile bool isLoaded = false;

        public ConcurrentDictionary<string, int> Tags { get => tags; }

        /// <summary>
        /// Reads the tags file into Tags; a missing file leaves Tags empty. When the file can't be
        /// read, saving stays off for the session and the failure is thrown for the caller to
        /// report.
        /// </summary>
        public async Task LoadAsync()
        {
            isLoaded = false;

            if (!await SettingsManager.LoadFromFileAsync(SettingsManager.TagsFullPath, Tags))
            {
                throw new IOException("Could not read the tags file " + SettingsManager.TagsFullPath);
            }

            isLoaded = true;
        }

        /// <summary>
        /// The tagged paths with the given tag that still exist, as list items.
        /// </summary>
        public List<FileFolderDataBase> GetTagsOfColor(int tag)
        {
            var items = new List<FileFolderDataBase>();
            foreach (var pair in Tags)
            {
                if (pair.Value != tag)
                {
                    continue;
                }

                var item = cHelperFiles.CreateFFDFromPath(pair.Key);
                if (item != null)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Writes Tags to the tags file in the background; does nothing before the file is loaded.
        /// </summary>
        public void Save()
        {
            if (!isLoaded)
            {
                return;
            }

            _ = SettingsManager.SaveToFileAsync2(SettingsManager.TagsFullPath, Tags, false);
        }

        /// <summary>
        /// Moves the tag of oldPath, if it has one, to newPath (a rename or a move). An empty
        /// oldPath, as for a note saved for the first time, changes nothing.
        /// </summary>
        public static void UpdateTagIfAvailable(string oldPath, string newPath)
        {
            if (string.IsNullOrEmpty(oldPath))
            {
                return;
            }

            if (Instance.Tags.TryRemove(oldPath, out int tag))
            {
                Instance.Tags[newPath] = tag;
                Instance.Save();
            }
        }

        /// <summary>
        /// Moves the tags of everything inside folder oldPath to the same place inside newPath.
        /// Example: oldPath "C:\a", newPath "D:\b" moves the tag of "C:\a\x\y.txt" to
        /// "D:\b\x\y.txt". The folder's own tag is left to UpdateTagIfAvailable.
        /// </summary>
        public static void UpdateTagsOfAllChildren(string oldPath, string newPath)
        {
            string oldPrefix = FolderPrefix(oldPath);
            string newPrefix = FolderPrefix(newPath);
            bool changed = false;

            // Keys is a snapshot, so keys added in the loop are not visited again.
            foreach (var key in Instance.Tags.Keys)
            {
                if (key.StartsWith(oldPrefix, StringComparison.OrdinalIgnoreCase) && Instance.Tags.TryRemove(key, out int tag))
                {
                    Instance.Tags[newPrefix + key.Substring(oldPrefix.Length)] = tag;
                    changed = true;
                }
            }

            if (changed)
            {
                Instance.Save();
            }
        }

        /// <summary>
        /// Removes the tag of path and the tags of everything inside it.
        /// </summary>
        public static void DeleteTagsOfThisAndAllChildren(string path)
        {
            bool changed = Instance.Tags.TryRemove(path, out _);
            string prefix = FolderPrefix(path);

            foreach (var key in Instance.Tags.Keys)
            {
                if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && Instance.Tags.TryRemove(key, out _))
                {
                    changed = true;
                }
            }

            if (changed)
            {
                Instance.Save();
            }
        }

        /// <summary>
        /// The folder path with one separator at its end: "C:\a" and "C:\a\" give "C:\a\", and a
        /// drive root "D:\" stays "D:\".
        /// </summary>
        private static string FolderPrefix(string folder)
        {
            return folder.TrimEnd('\\') + "\\";
        }
    }
}
