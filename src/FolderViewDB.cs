/*
 * Keeps per-folder view settings in a LiteDB file through a single shared instance. Each save or
 * load opens the database in shared connection mode inside one process-wide lock and disposes it
 * before returning, so no connection is held between calls. SaveFolderView upserts a FolderView
 * keyed by its folder path. LoadFolderView looks up the exact path and, when inheritance applies,
 * the nearest ancestor with a stored view. Failures are logged, sometimes shown or sent to
 * telemetry, and never thrown to the caller; loads then return null.
 */
using Alphaleonis.Win32.Filesystem;
using LiteDB;
using Serilog;
using System;
using System.Linq;
using System.Windows;

namespace Melratra
{
    class FolderViewDB
    {
        public static readonly FolderViewDB instance = new FolderViewDB();

        public static FolderViewDB Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Serializes every database open in this process, so saves and loads never overlap here.
        /// </summary>
        private static readonly object dbLock = new object();
        /// <summary>
        /// Cached once the file is found and never reset. Until then each load checks for the file
        /// again.
        /// </summary>
        private static bool dbExists = false;
        /// <summary>
        /// Only the first IOException during a load is shown to the user; later ones are only
        /// logged.
        /// </summary>
        private static bool shownIOEx = false;
        private bool sentExceptionLoadingDB = false;

        private FolderViewDB() { }

        /// <summary>
        /// An empty or null path is ignored. Errors are logged and reported but not rethrown.
        /// </summary>
        internal void SaveFolderView(string fullpath, FolderView fv)
        {
            if (string.IsNullOrEmpty(fullpath))
            {
                return;
            }


            string dbPath = SettingsManager.GetFolderViewDBFullPath();

            try
            {
                lock (dbLock)
                {
                    using (var db = new LiteDatabase(new LiteDB.ConnectionString { Filename = dbPath, Connection = LiteDB.ConnectionType.Shared }))
                    {
                        var col = db.GetCollection<FolderView>("FolderViews", BsonAutoId.ObjectId);

                        // The unique index on Path is requested only while the collection is
                        // empty, i.e. before the first record is stored.
                        if (col.Count() == 0)
                        {
                            col.EnsureIndex(x => x.Path, true);
                        }

                        // The id is passed explicitly as fullpath, so saving the same folder again
                        // replaces its record.
                        col.Upsert(fullpath, fv);
                    }
                }


            }
            catch (Exception ex)
            {
                Log.Error(ex, "Folder View database save error");
                MyEventAggregator.LogException("Couldn't save Folder View. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns null when the file is absent, the path is empty, the collection is empty,
        /// nothing matches, or any error occurs.
        /// </summary>
        internal FolderView LoadFolderView(string fullpath)
        {
            string dbPath = SettingsManager.GetFolderViewDBFullPath();

            if (!dbExists)
            {
                dbExists = cHelperFiles.FileExists(dbPath);
            }

            if (!dbExists || string.IsNullOrEmpty(fullpath))
            {
                return null;
            }

            try
            {
                lock (dbLock)
                {
                    using (var db = new LiteDatabase(new LiteDB.ConnectionString { Filename = dbPath, Connection = LiteDB.ConnectionType.Shared }))
                    {
                        var col = db.GetCollection<FolderView>("FolderViews", BsonAutoId.ObjectId);

                        if (col.Count() == 0)
                        {
                            return null;
                        }

                        var result = col.FindOne(x => x.Path.Equals(fullpath));

                        if (result != null)
                        {
                            return result;
                        }
                        else
                        {
                            // Inheritance applies only when InheritFilesView is on and
                            // AutoSwitchToThumbView is off.
                            if (Properties.Settings.Default.InheritFilesView && !Properties.Settings.Default.AutoSwitchToThumbView)
                            {
                                //if no view set for that particular folder and auto view is off, find closest parent folder that
                                //has a set view.
                                string parent = Path.GetDirectoryName(fullpath);
                                // Climbs ancestors, e.g. C:\a\b\c then C:\a\b, C:\a and C:\, until
                                // GetDirectoryName gives null or empty. The first stored view
                                // found wins.
                                while (!string.IsNullOrEmpty(parent))
                                {
                                    result = col.FindOne(x => x.Path.Equals(parent));
                                    if (result != null)
                                    {
                                        // ignore resolution, duration, etc
                                        if (result.SD.By == FilesSorting.Resolution || result.SD.By == FilesSorting.Duration ||
                                            result.SD.By == FilesSorting.DateTaken || result.SD.By == FilesSorting.ColorTag)
                                        {
                                            result.SD = new SortingData() { By = Properties.Settings.Default.DefaultSortFilesBy, Dir = Properties.Settings.Default.DefaultSortDirection, FTop = Properties.Settings.Default.DefaultSortFoldersOnTop };
                                        }
                                        return result;
                                    }
                                    parent = Path.GetDirectoryName(parent);
                                }
                            }

                            return null;
                        }
                    }
                }

            }
            catch (System.IO.DirectoryNotFoundException dnfe)
            {
                if (!Alphaleonis.Win32.Filesystem.Directory.Exists(SettingsManager.UserSettingsDir))
                {
                    if (MainSettings.ProgramSettingsDir == SettingsDirs.Program)
                    {
                        MessageBox.Show("Settings folder " + Path.GetDirectoryName(SettingsManager.UserSettingsDir) + " doesn't exist anymore. If you have just moved the entire Melratra folder you will have to restart the program so it knows again where its files are located. Any changes you make now will not be saved until program is restarted.", "Error");
                    }
                    else
                    {
                        MessageBox.Show("Settings folder " + Path.GetDirectoryName(SettingsManager.UserSettingsDir) + " doesn't exist anymore. Make sure no program is removing it. Restore it and restart the program for proper operation", "Error");
                    }
                }
                else
                {
                    Telemetry.TrackException(dnfe);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                Log.Error("Folder View load error");
            }
            catch (System.IO.IOException ioe)
            {
                if (!shownIOEx)
                {
                    MyEventAggregator.LogException(ioe);
                    shownIOEx = true;
                }
                Log.Error(ioe.Message);
            }
            catch (Exception ex)
            {
                // A message mentioning "Cloud" is taken as the settings folder being on a synced
                // location and is shown to the user. Telemetry gets only the first such exception.
                if (ex.Message.Contains("Cloud"))
                {
                    MyEventAggregator.LogError2("Melratra settings can't be on a cloud synchronized folder!", "");
                }

                Log.Error(ex, "Folder View load from database error for " + fullpath);
                if (!sentExceptionLoadingDB)
                {
                    sentExceptionLoadingDB = true;
                    Telemetry.TrackException(ex);
                }
            }
            // All caught failures end here, so callers receive null just as when no view is
            // stored.
            return null;
        }
    }

    /// <summary>
    /// One stored view per folder. Path is the document id, so records are looked up and replaced
    /// by folder path.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    class FolderView
    {
        // Auto-implemented properties
        [BsonId]
        public string Path { get; set; }
        public SortingData SD { get; set; }     //backwards compatible. "SD" was before "FVD"
        public string FVD { get; set; }
        public double ThumbWidth { get; set; }
    }
}
