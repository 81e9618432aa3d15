/*
 * Keeps lists of folder paths in a LiteDB file whose location comes from SettingsManager, with one
 * named collection per list and History as the default. Each method opens the database in shared
 * connection mode inside a lock on one static object, so calls from different threads of this
 * process run one after another. AddPath stores a path as a single fresh record, GetPaths reads a
 * whole collection back as a list, and UpdateViewName rewrites a stored value in the FolderViews
 * collection. Failures are logged rather than thrown.
 */
using Alphaleonis.Win32.Filesystem;
using LiteDB;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melratra
{
    class PathsDB
    {
        public static readonly PathsDB instance;
        /// <summary>
        /// Taken around every database open, so only one thread at a time goes through this class
        /// to the file.
        /// </summary>
        private static readonly object dbLock;

        public static PathsDB Instance
        {
            get
            {
                return PathsDB.instance;
            }
        }

        static PathsDB()
        {
            PathsDB.instance = new PathsDB();
            PathsDB.dbLock = new object();
        }

        private PathsDB()
        {
        }

        /// <summary>
        /// Removes every record whose Path equals fullpath and then inserts a new one, so a path is
        /// stored at most once per collection. DbTable names the collection; the trailing comment
        /// lists the names callers use. Errors are logged and also reported through
        /// MyEventAggregator instead of being thrown.
        /// </summary>
        internal void AddPath(string fullpath, string DbTable = "History") // "FolderViews","Archives", "History"
        {
            var path = SettingsManager.GetPathsDBFullPath();

            try
            {
                lock (dbLock)
                {
                    using (var db = new LiteDatabase(new ConnectionString()
                    {
                        Filename = path,
                        Connection = ConnectionType.Shared
                    }))
                    {
                        var views = db.GetCollection<PathDataSimple>(DbTable);

                        //Delete and insert path again.
                        views.DeleteMany(x => x.Path.Equals(fullpath));

                        if (views.Count() > 2)
                        {
                            views.Delete(0);
                        }

                        views.Upsert(new PathDataSimple()
                        {
                            Path = fullpath
                        });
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
        /// Returns null, not an empty sequence, when the database file is absent, when the
        /// collection has no records, or when reading fails, so callers must check for null.
        /// </summary>
        internal IEnumerable<PathDataSimple> GetPaths(string fullpath, string DbTable = "History") // "FolderViews","Archives", "History"
        {
            var path = SettingsManager.GetPathsDBFullPath();
            if (!cHelperFiles.FileExists(path)) return null;

            try
            {
                lock (dbLock)
                {
                    using (var db = new LiteDatabase(new ConnectionString()
                    {
                        Filename = path,
                        Connection = ConnectionType.Shared
                    }))
                    {
                        var views = db.GetCollection<PathDataSimple>(DbTable);

                        if (views.Count() == 0) return null;

                        // ToList reads every record before the using block disposes the database,
                        // so the returned list does not depend on an open connection.
                        return views.FindAll().ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Folder View load from database error");
            }

            return null;
        }

        /// <summary>
        /// Walks every FolderView record and replaces the FVD value ThumbView with Thumbs+Details.
        /// Each record is written back whether it changed or not. Returns early when the file or
        /// the collection is empty.
        /// </summary>
        internal void UpdateViewName()
        {
            var path = SettingsManager.GetPathsDBFullPath();
            if (!cHelperFiles.FileExists(path)) return;

            try
            {
                lock (dbLock)
                {
                    using (var db = new LiteDatabase(new ConnectionString()
                    {
                        Filename = path,
                        Connection = ConnectionType.Shared
                    }))
                    {
                        var views = db.GetCollection<FolderView>("FolderViews");

                        if (views.Count() == 0) return;

                        var vvals = views.FindAll();

                        //update db
                        foreach (var v in vvals)
                        {
                            if (v.FVD == "ThumbView")
                            {
                                v.FVD = "Thumbs+Details";
                            }
                            views.Update(v);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error updating View Name");
            }
        }
    }
	#region Data classes

    //no ObjectID
    [Obfuscation(ApplyToMembers = true, Exclude = true)]
    class PathDataSimple
    {
        /// <summary>
        /// The field that AddPath compares against when it removes an earlier copy of the same
        /// path.
        /// </summary>
        public string Path { get; set; }
        public string Alias { get; set; }
    }

    #endregion
}
