using System;
using System.IO;
using LiteDB;

namespace Melratra
{
    /// <summary>
    /// The tab list's database: one LiteDatabase for the whole program, opened on first use, in
    /// TabList.db in the settings folder. Shared mode lets another instance of the program open
    /// the file too.
    /// </summary>
    internal static class AppDB
    {
        private static readonly Lazy<LiteDatabase> db = new Lazy<LiteDatabase>(() => new LiteDatabase(new ConnectionString
        {
            Filename = Path.Combine(SettingsManager.UserSettingsDir, "TabList.db"),
            Connection = ConnectionType.Shared
        }));

        public static LiteDatabase SingleInstanceDB => db.Value;
    }
}
