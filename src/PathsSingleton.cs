/*
 * Holds the in-memory folder lists for history, saved destinations and recent folders as
 * observable collections, shared through one lazily created instance. The constructor starts
 * loading history and destinations from their files without waiting for it, so the collections may
 * still be filling when the instance is first used. AddPath and InsertPathToRecentCol move a path
 * to the top of a list and trim the list to a size limit. SaveAll writes the lists back on exit,
 * and deletes the history file when history is cleared on close or is empty.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Linq;
using System.Threading.Tasks;
using SavedDestinationPath = Melratra.PathData;

namespace Melratra
{
    class PathsSingleton
    {
        #region Singleton initiation
        /// <summary>
        /// Text of the recent list with one entry per line, rebuilt after each insert into that
        /// list.
        /// </summary>
        public string RecentFolders = string.Empty;

        /// <summary>
        /// Lazy&lt;T&gt; with its default mode is thread-safe and runs the factory once, so every
        /// caller shares one instance and one load.
        /// </summary>
        private static readonly Lazy<PathsSingleton> lazy =
            new Lazy<PathsSingleton>(() => new PathsSingleton());

        public static PathsSingleton Instance { get { return lazy.Value; } }

        private FilesObservableCollection historyCol = new ();
        private FilesObservableCollection destinationsCol = new();
        private RangeObservableCollection<string> recentCol = new();

        /// <summary>
        /// Initial Loading of data on app startup (not async)
        /// </summary>
        public PathsSingleton()
        {
            // The returned task is discarded. Loading goes on after construction, and an exception
            // thrown by a load is not seen here.
            LoadAndPrepareAsync(); 
        }

        #endregion

        public FilesObservableCollection HistoryCollection { get => historyCol; }

        public FilesObservableCollection DestinationsCollection { get => destinationsCol; }
        public RangeObservableCollection<string> RecentCollection { get => recentCol; }

        private async Task LoadAndPrepareAsync()
        {
            if (WindowManager.isTerminating) return; //this is ugly but need to prevent sudden crashes after program is sent to background

            //prepare colelctions

            //History load/prepare
            if (cHelperFiles.FileExists(SettingsManager.HistoryFullPath))
            {
                // Each list is read only when its file exists; a missing file leaves that
                // collection empty.
                await SettingsManager.LoadFromFileAsync(SettingsManager.HistoryFullPath, HistoryCollection);
            }

            //Destinations load/prepare
            if (cHelperFiles.FileExists(SettingsManager.DestinationsFullPath))
            {
                await SettingsManager.LoadFromFileAsync(SettingsManager.DestinationsFullPath, DestinationsCollection);
            }

        }

        /// <summary>
        /// Method to be called on app exit 
        /// </summary>
        public void SaveAll()
        {
            //Save History
            if (!Properties.Settings.Default.ClearHistoryOnClose && HistoryCollection.Count > 0)
            {
                SettingsManager.SaveToFileTransacted(SettingsManager.HistoryFullPath, HistoryCollection); //Collection name not important (just have to be same across program) - as it is just used for json serialize key
            }
            else
            {
                // Reached when history is cleared on close or the list is empty. Deleting the file
                // stops the next start from reloading old entries, and a failed delete is ignored.
                try
                {
                    if (cHelperFiles.FileExists(SettingsManager.HistoryFullPath))
                    {
                        System.IO.File.Delete(SettingsManager.HistoryFullPath);
                    }
                }
                catch { }
            }

            //Save Destinations
            if (DestinationsCollection.Count > 0)
            {
                // An empty destinations list leaves any earlier file in place, so the next start
                // loads those saved destinations again.
                SettingsManager.SaveToFileTransacted(SettingsManager.DestinationsFullPath, DestinationsCollection);
            }
        }

        /// <summary>
        /// Removes the first entry whose FullPath equals path, trims the list from the tail until
        /// one slot is left below the limit for colName, then inserts a new PathData at index 0.
        /// Example: with HistoryMaxItems 10 and ten entries that do not include path, index 9 is
        /// removed, leaving 9, and the insert brings the list back to 10. For Recent the list is
        /// trimmed to 8, so it ends with 9 entries.
        /// </summary>
        private void InsertPathToTop(string path, FilesObservableCollection col, string colName)
        {
            //Remove existing on the same path
            for (int i = 0; i < col.Count(); i++)
            {
                if (col[i] is PathData &&  (col[i] as PathData).FullPath == path)
                {
                    col.RemoveAt(i);
                    break;
                }
            }

            //remove excess
            try
            {
                // If a limit setting is 0 or less, RemoveAt receives a negative index and throws,
                // and the empty catch then skips all trimming.
                if (colName == "History")
                {
                    while (col.Count > Properties.Settings.Default.HistoryMaxItems-1)
                    {
                        col.RemoveAt(Properties.Settings.Default.HistoryMaxItems - 1);
                    }
                }
                else if (colName == "Recent")
                {
                    while (col.Count > 8) { col.RemoveAt(8); }
                }
                else if (colName == "Destination")
                {
                    while (col.Count > Properties.Settings.Default.SavedDestinationsCount-1)
                    {
                        col.RemoveAt(Properties.Settings.Default.SavedDestinationsCount - 1);
                    }
                }
            }
            catch { }

            //add to the top
            col.Insert(0, new SavedDestinationPath(path, colName, string.Empty, FSITypes.Folder));

            //update recent 
            if(colName == "Recent")
            {
                // string.Join uses each item's ToString text. Only the Recent branch rebuilds this
                // text.
                RecentFolders = string.Join(Environment.NewLine, col);
            }
        }

        /// <summary>
        /// Moves a plain string to the top of the recent list: it removes the first equal entry,
        /// trims to 8 entries and inserts at index 0, so the list holds at most 9. string.Equals is
        /// ordinal and case-sensitive, so paths that differ only in case are kept as separate
        /// entries. Example: with 9 entries that lack path, index 8 is dropped and the insert gives
        /// 9 again.
        /// </summary>
        internal void InsertPathToRecentCol(string path)
        {
            RangeObservableCollection<string> destinations = Instance.RecentCollection;

            //Remove existing on the same path
            for (int i = 0; i < destinations.Count(); i++)
            {
                if (destinations[i].Equals(path))
                {
                    destinations.RemoveAt(i);
                    break;
                }
            }

            //remove excess
            while (destinations.Count > 8)
            {
                destinations.RemoveAt(8);
            }

            //add to the top
            destinations.Insert(0, path);

            //update recent 
            RecentFolders = string.Join(Environment.NewLine, destinations);
        }

        /// <summary>
        /// Routes the path to the list named by colName. Any other name, including Recent, is
        /// ignored.
        /// </summary>
        internal void AddPath(string path, string colName)
        {
            switch (colName)
            {
                case "History":
                    InsertPathToTop(path, HistoryCollection, colName);
                    break;

                case "Destination":
                    InsertPathToTop(path, DestinationsCollection, colName);
                    break;

                default:
                    break;
            }
        }
    }
}
