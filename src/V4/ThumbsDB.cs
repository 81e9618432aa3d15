/*
 * Keeps a local LiteDB file of thumbnails plus in-memory caches of type icons. One lazily created
 * ThumbsDb instance owns the connection; methods open it on demand through InitDb when db is null,
 * and Disconnect closes it so the next call reopens it. Thumbnails are FFDData records keyed by
 * full path in two collections, ThumbData96 and ThumbData256, with bitmaps stored as PNG bytes
 * through the mapper InitSerializer registers. The per-thumbnail read, write and delete methods
 * return early when UseLocalThumbsDb is off or the window manager is terminating, and database
 * errors are caught and sent to logs, telemetry or the user.
 */
using System;
using System.Windows.Media.Imaging;
using Microsoft.ApplicationInsights;
using Serilog;
using System.Threading.Tasks;
using LiteDB;
using Melratra.Properties;
using System.IO;
using System.Collections.Concurrent;

namespace Melratra.V4
{
    class ThumbsDb
    {
 
        /// <summary>
        /// Null until InitDb runs and again after Disconnect; database methods check it and reopen
        /// before use.
        /// </summary>
        private LiteDatabase db;
        /// <summary>
        /// Process-wide icon caches keyed by type, one per size; they never touch the database.
        /// </summary>
        static ConcurrentDictionary<string, BitmapSource> Thumb96Collection = new ConcurrentDictionary<string, BitmapSource>();
        static ConcurrentDictionary<string, BitmapSource> Thumb256Collection = new ConcurrentDictionary<string, BitmapSource>();

        /// <summary>
        /// TryAdd keeps the first icon stored for a type; later calls for the same type and size
        /// leave it unchanged.
        /// </summary>
        internal static void StoreTypeIconInCache(string type,BitmapSource icon,bool size96)
        {
            if (size96)
                Thumb96Collection.TryAdd(type, icon);
            else 
                Thumb256Collection.TryAdd(type, icon);
        }

        /// <summary>
        /// Returns null when the type has no icon cached at the requested size.
        /// </summary>
        internal static BitmapSource GetTypeIconFromCache(string type, bool size96)
        {
            BitmapSource icon = null;
            if (size96)
            {
                if (Thumb96Collection.TryGetValue(type, out icon))
                    return icon;
            }
            else
            {
                if (Thumb256Collection.TryGetValue(type, out icon))

                    return icon;
            }
            return null;
        }

        /// <summary>
        /// Lazy&lt;T&gt; builds the shared instance on the first read of Instance and, by default,
        /// does so once even under concurrent access.
        /// </summary>
        private static readonly Lazy<ThumbsDb> lazy =
        new Lazy<ThumbsDb>(() => new ThumbsDb());

        public static ThumbsDb Instance { get { return lazy.Value; } }

        /// <summary>
        /// reportedNoAccess limits repeated folder-access messages; numberOfIssuesWithDB counts the
        /// collection rebuilds done in StoreThumbInDb.
        /// </summary>
        private static int reportedNoAccess = 0;
        private static int numberOfIssuesWithDB = 0;
        /// <summary>
        /// Opens the database at once when the local database is enabled. A missing folder is shown
        /// to the user and logged for the first three occurrences and sent to telemetry only on the
        /// first; other failures go to telemetry along with a log of what is locking the database
        /// file.
        /// </summary>
        public ThumbsDb()
        {
            try
            {
                if (!MainSettings.UseLocalThumbsDb) return;

                if (db == null)
                    InitDb();

            }
            catch (DirectoryNotFoundException ex)
            {
                if (reportedNoAccess < 3)
                {
                    MyEventAggregator.LogError2("Program couldn't access folder for its thumbnail database", "");
                    Log.Error(ex.Message);
                }
                if (reportedNoAccess == 0)
                    Telemetry.TrackException(ex);
                reportedNoAccess++;
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
                cHelperFiles.LogWhatIsLockingSettings(SettingsManager.GetThumbsDbFullPath(), true, false);
            }
        }


        /// <summary>
        /// Registers with the global BsonMapper how BitmapSource is stored: encoded as a single PNG
        /// frame into a byte array, and read back as a BitmapImage. Being global, the registration
        /// applies to every LiteDB use in the process.
        /// </summary>
        void InitSerializer()
        {
            try
            {
                BsonMapper.Global.RegisterType<BitmapSource>(
                bitmap => {
                using (MemoryStream ms = new MemoryStream())
                {
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(bitmap));
                    enc.Save(ms);
                    BsonValue v = new BsonValue();
                    v = ms.ToArray();
                    return v;
                }
                },
                value => {
                        using (MemoryStream ms = new MemoryStream(value.AsBinary))
                        { 
                            BitmapImage img = new BitmapImage();
                            img.BeginInit();
                            img.StreamSource = ms;
                            // OnLoad decodes the whole stream during EndInit, so the image stays
                            // usable after the using block disposes the MemoryStream.
                            img.CacheOption = BitmapCacheOption.OnLoad;
                            img.EndInit();
                            // Freezing makes the image read-only so threads other than the
                            // decoding one can use it.
                            img.Freeze();
                            return img;
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Path of the most recent store attempt; StoreThumbInDb checks it is non-empty before
        /// sending a rebuild error to telemetry.
        /// </summary>
        private static string lastaddedname = string.Empty;

        private void InitDb()
        {
            if (!MainSettings.UseLocalThumbsDb) return;
            // Shared connection mode lets more than one process open the same database file.
            db = new LiteDatabase(new ConnectionString { Filename = SettingsManager.GetThumbsDbFullPath(), Connection = ConnectionType.Shared });
            // The mapper is registered right after opening, before any FFDData holding a Thumb is
            // read or written.
            InitSerializer();
        }

        /// <summary>
        /// Writes one record keyed by fullpath into the collection picked by size: 96 goes to
        /// ThumbData96 and any other value to ThumbData256. Paths over 1023 characters and bitmaps
        /// over 512 pixels on either side are skipped without error.
        /// </summary>
        public void StoreThumbInDb(string fullpath, BitmapSource bitmap, int size,long timestamp, bool IsFolder)
        {
            if (!MainSettings.UseLocalThumbsDb) return;
            try
            {
                if (fullpath.Length > 1023) return;
                if (bitmap.PixelWidth > 512 || bitmap.PixelHeight > 512) return;
                if (WindowManager.isTerminating) return;

                if (db == null)
                    InitDb();

                ILiteCollection<FFDData> DataCol = db.GetCollection<FFDData>((size == 96 ? "ThumbData96" : "ThumbData256"), LiteDB.BsonAutoId.ObjectId) ;
                lastaddedname = fullpath;
                DataCol.EnsureIndex(x => x.Path, true);
                FFDData entry = new FFDData() { Path = fullpath, Thumb = bitmap, T = timestamp };
                // Upsert by path replaces an older thumbnail for the same file instead of adding a
                // second record.
                DataCol.Upsert(fullpath,entry);
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                // Errors whose message contains this text are only sent to telemetry, with the
                // bitmap's pixel size, and no further handling follows.
                if (ex.Message.Contains("16683050"))
                {
                    Telemetry.TrackException(new Exception("(LiteDB) " + ex.Message + " for file " + fullpath.TakeLast(6) + " bitmap: " + bitmap.PixelWidth + "x" + bitmap.PixelHeight));
                    return;
                }

                // Switches the local database off in saved settings when an IOException occurs
                // while it holds no thumbnails, or once more than five rebuilds are counted: after
                // the sixth rebuild below numberOfIssuesWithDB is 6, and the next failure of any
                // kind lands here. The message tells the user a restart is needed.
                if ((ex is IOException && GetCountTotal() ==0) || numberOfIssuesWithDB > 5)
                {
                    MyEventAggregator.LogError2("Unable to use local thumbnail database. Restart program to switch to using Windows db. Check log for details.", "");
                    Log.Error("Program cannot use local thumbnail database so it is switching to using Windows thumbnail database on next start. The reason is: ");
                    Log.Error(ex.Message);
                    Settings.Default.UseLocalThumbsDb = false;
                    Settings.Default.Save();
                    return;
                }

                if (ex.Message.Contains("space")) MyEventAggregator.LogError2(ex.Message, "");
                // For errors with this message text both thumbnail collections are dropped and the
                // file rebuilt, discarding every stored thumbnail; the counter rises each time so
                // repeats reach the switch-off above. Handling then continues with the checks
                // below.
                if (ex.Message.Contains("20") && ex.Message.Contains("Module") )
                {
                    try
                    {
                        if (numberOfIssuesWithDB == 0 && !string.IsNullOrEmpty(lastaddedname)) // reduce number of same event being sent
                        Telemetry.TrackException(new Exception("Thumbs db error for previous file " + fullpath));
                        db.DropCollection("ThumbData96");
                        db.DropCollection("ThumbData256");
                        db.Rebuild();
                    }
                    catch (Exception innerEx)
                    {
                        Telemetry.TrackException(innerEx);
                    }
                    numberOfIssuesWithDB++;
                }

                if (fullpath.Contains("ffs_lock")) MyEventAggregator.LogError2("FreeFileSync is preventing proper operation because it is locking OC database", "");
                // Disconnect closes the connection so the next call reopens the file through
                // InitDb; every other error reaching this point goes to telemetry.
                if (ex.Message.Contains("empty page must be"))
                {
                    Disconnect();
                    Serilog.Log.Error("Error writing to thumbs database. Restart program to reinit the database");
                }
                else
                Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Looks up the record whose id is fullpath in the collection for size; returns null when
        /// the setting is off, the path is too long, no record exists or the lookup fails. Callers
        /// compare the record's T with the file's write time themselves.
        /// </summary>
        public FFDData GetThumbFromDb(string fullpath, int size)
        {
            if (!MainSettings.UseLocalThumbsDb) return null;
            try
            {
                if (fullpath.Length > 1023) return null;
                if (WindowManager.isTerminating) return null;
                if (db == null)
                    InitDb();

                ILiteCollection<FFDData> DataCol = db.GetCollection<FFDData>((size ==96? "ThumbData96" : "ThumbData256"), LiteDB.BsonAutoId.ObjectId);
                var coll = DataCol.FindById(fullpath);
                if (coll != null) return coll;
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
            return null;
        }

        /// <summary>
        /// Deletes records whose Path equals fullpath from the collection picked by size, using the
        /// same 96-or-256 rule as StoreThumbInDb.
        /// </summary>
        public void RemoveThumbFromDb(string fullpath, int size)
        {
            if (!MainSettings.UseLocalThumbsDb) return;
            try
            {
                if (WindowManager.isTerminating) return;
                if (db == null)
                    InitDb();

                ILiteCollection<FFDData> DataCol = db.GetCollection<FFDData>((size == 96 ? "ThumbData96" : "ThumbData256"), LiteDB.BsonAutoId.ObjectId) ;
                DataCol.DeleteMany(x => x.Path.Equals(fullpath));
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Moves a record from oldPath to newPath in both collections. A found record is deleted,
        /// but the copy under newPath is written only if newPath is under 1023 characters and the
        /// stored T equals dateTicks or dateTicks is 0, so a file whose timestamp changed loses its
        /// thumbnail instead of carrying a stale one. Exceptions are ignored.
        /// </summary>
        public void UpdateThumbPath(string oldPath,string newPath,long dateTicks)
        {
            if (!MainSettings.UseLocalThumbsDb) return;
            try
            {
                if (oldPath.Length > 1023) return;
                if (WindowManager.isTerminating) return;

                if (db == null)
                    InitDb();

                ILiteCollection<FFDData> DataCol = db.GetCollection<FFDData>("ThumbData96", LiteDB.BsonAutoId.ObjectId);
                var coll = DataCol.FindOne(x => x.Path == oldPath);
                if (coll != null)
                {
                    DataCol.Delete(oldPath);
                    FFDData entry = new FFDData() { Path = newPath, Thumb = coll.Thumb, T = coll.T };
                    if (newPath.Length < 1023)
                    {
                        if (coll.T == dateTicks || dateTicks == 0)
                        {
                            DataCol.Upsert(entry);
                        }
                    }
                    DataCol.EnsureIndex(x => x.Path, true);
                }
                    
                DataCol = db.GetCollection<FFDData>("ThumbData256", LiteDB.BsonAutoId.ObjectId);
                coll = DataCol.FindOne(x => x.Path == oldPath);
                if (coll != null)
                {
                    DataCol.Delete(oldPath);
                    FFDData entry = new FFDData() { Path = newPath, Thumb = coll.Thumb, T = coll.T };
                    if (newPath.Length < 1023)
                    {
                        if (coll.T == dateTicks || dateTicks == 0)
                        {
                            DataCol.Upsert(entry);
                        }
                    }
                    DataCol.EnsureIndex(x => x.Path, true);
                }
 
            }

            catch (Exception)
            {
            }
                    
        }

        /// <summary>
        /// Removes the record for oldPath and every record beneath it in both collections; the
        /// appended backslash limits the prefix match to descendants, so removing C:\Photos deletes
        /// C:\Photos\a.jpg but keeps C:\Photos2\b.jpg. Exceptions are ignored.
        /// </summary>
        public void RemoveThumbsStartingWith(string oldPath)
        {
            if (!MainSettings.UseLocalThumbsDb) return;
            try
            {
                if (oldPath.Length > 1023) return;
                if (WindowManager.isTerminating) return;

                if (db == null)
                    InitDb();

                ILiteCollection<FFDData> DataCol;
                DataCol = db.GetCollection<FFDData>("ThumbData96", LiteDB.BsonAutoId.ObjectId);
                var coll = DataCol.FindOne(x => x.Path == oldPath);
                if (coll != null) DataCol.Delete(oldPath);

                var nr = DataCol.DeleteMany(x => x.Path.StartsWith(oldPath + "\\"));

                DataCol = db.GetCollection<FFDData>("ThumbData256", LiteDB.BsonAutoId.ObjectId);
                coll = DataCol.FindOne(x => x.Path == oldPath);
                if (coll != null) DataCol.Delete(oldPath);
            
                var nr2 = DataCol.DeleteMany(x => x.Path.StartsWith(oldPath + "\\"));
            }

            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Counts only ThumbData96; returns -1 while terminating and 0 on any caught error, showing
        /// access and missing-folder errors to the user.
        /// </summary>
        public int GetCount()
        {
            try
            {
                if (WindowManager.isTerminating) return -1;

                if (db == null)
                    InitDb();

                ILiteCollection<FFDData> DataCol = db.GetCollection<FFDData>("ThumbData96", LiteDB.BsonAutoId.ObjectId);
                return DataCol.Count();

            }
            catch (UnauthorizedAccessException)
            {
                MyEventAggregator.LogError2("Error getting permissions to store thumbnails in OC folder", "");
            }
            catch (ObjectDisposedException) { }
            catch (DirectoryNotFoundException)
            {
                MyEventAggregator.LogError2("Thumbnail database folder is missing: " + SettingsManager.GetThumbsDbFullPath() + ".", "");
            }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Sums both collections; -1 means terminating or no open database, and 0 means an error
        /// was caught or the database is empty. StoreThumbInDb uses a 0 result when deciding
        /// whether to switch the database off.
        /// </summary>
        public int GetCountTotal()
        {
            try
            {
                if (WindowManager.isTerminating) return -1;

                if (db == null)
                    InitDb();

                if (db != null)
                {
                    ILiteCollection<FFDData> DataCol = db.GetCollection<FFDData>("ThumbData96", LiteDB.BsonAutoId.ObjectId);
                    ILiteCollection<FFDData> DataCol2 = db.GetCollection<FFDData>("ThumbData256", LiteDB.BsonAutoId.ObjectId);
                    return DataCol.Count() + DataCol2.Count();
                }
                else
                    return -1;

            }
            catch (IOException ex)
            {
                // The first IOException in the process is shown to the user; every one is logged.
                if (!shownIOEx)
                {
                    MyEventAggregator.LogException(ex);
                    shownIOEx = true;
                }
                Serilog.Log.Error(ex.Message);
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
            return 0;
        }

        private static bool shownIOEx = false;

        /// <summary>
        /// Reports the database file size in whole megabytes of 1,000,000 bytes, truncated:
        /// 52,400,000 bytes gives 52. Any failure, such as a missing file, gives 0.
        /// </summary>
        public  int GetTotalSize()
        {

            try
            {
                var chunkSize = new FileInfo(SettingsManager.GetThumbsDbFullPath());
                return (int)(chunkSize.Length / 1000000);

            }
            catch (Exception)
            {
                return 0;
            }

        }

        /// <summary>
        /// Deletes records in both collections whose path ends with the extension, ignoring case,
        /// so passing .jpg also removes .JPG entries. Exceptions are ignored.
        /// </summary>
        public void DelThumbsWithExtension(string extWithDot)
        {
            if (!MainSettings.UseLocalThumbsDb) return;
            try
            {
                if (WindowManager.isTerminating) return;
                if (db == null)
                    InitDb();

                ILiteCollection<FFDData> DataCol = db.GetCollection<FFDData>("ThumbData96", LiteDB.BsonAutoId.ObjectId);
                var nr = DataCol.DeleteMany(x => x.Path.EndsWith(extWithDot,StringComparison.OrdinalIgnoreCase));
                
                DataCol = db.GetCollection<FFDData>("ThumbData256", LiteDB.BsonAutoId.ObjectId);
                var nr2 = DataCol.DeleteMany(x => x.Path.EndsWith(extWithDot, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs the deletion on a thread-pool task and returns at once; with reportFinished the
        /// user is told once the deletion has run.
        /// </summary>
        public void DelThumbsWithExtensionInThread(string extWithDot,bool reportFinished = false)
        {
            try
            {
                Task.Run(() =>
                {
                    DelThumbsWithExtension(extWithDot);
                    if (reportFinished) MyEventAggregator.LogMessage2("Thumbnails for " + extWithDot + " files have been cleaned from database", "");
                }).ConfigureAwait(true);
            }
            catch { }
        }

        /// <summary>
        /// Empties both collections, drops them and rebuilds the file, then disconnects so the next
        /// database call reopens it through InitDb. The connection is opened here directly, without
        /// checking UseLocalThumbsDb.
        /// </summary>
        public void DeleteAllThumbs()
        {
            try
            {
                if (WindowManager.isTerminating) return;
                if (db == null)
                {
                    db = new LiteDatabase(new ConnectionString { Filename = SettingsManager.GetThumbsDbFullPath(), Connection = ConnectionType.Shared });
                    InitSerializer();
                }

                ILiteCollection<FFDData> DataCol = db.GetCollection<FFDData>("ThumbData96", LiteDB.BsonAutoId.ObjectId);
                ILiteCollection<FFDData> DataCol2 = db.GetCollection<FFDData>("ThumbData256", LiteDB.BsonAutoId.ObjectId);

                DataCol.DeleteAll();
                DataCol2.DeleteAll();

                db.DropCollection("ThumbData96");
                db.DropCollection("ThumbData256");
                db.Rebuild();

                Disconnect();
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                Telemetry.TrackException(ex);
            }
        }

        /// <summary>
        /// Disposes the connection and clears the field, which is what lets later calls see db ==
        /// null and reopen.
        /// </summary>
        internal void Disconnect()
        {
            try
            {
                if (db != null)
                {
                    db.Dispose();
                    db = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

    }

    /// <summary>
    /// One thumbnail record. Path is the BsonId, so each collection holds at most one record per
    /// path and id lookups use it; Thumb round-trips through the PNG mapping from InitSerializer; T
    /// holds the file's last-write ticks at storage time, compared when the thumbnail is read back
    /// and when it is moved.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    class FFDData
    {
        [LiteDB.BsonId]
        public string Path { get; set; }
        public System.Windows.Media.Imaging.BitmapSource Thumb { get; set; }
        public long T { get; set; }
        public bool Dir { get; set; }
   }
}
