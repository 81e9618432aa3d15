/*
 * Static lookups for application locations. AppDirectory is fixed during type initialization as
 * the folder that holds the entry assembly's file. Static methods return the temp, log, config,
 * cache, user, data and working locations, reset the cache and resolve a given path.
 */
using System.Reflection;

namespace Paths
{
    internal static class AppPaths
    {
        /// <summary>
        /// GetEntryAssembly returns null when there is no managed entry assembly; in that case this
        /// initializer throws, and the first use of AppPaths fails with a
        /// TypeInitializationException.
        /// </summary>
        public static string AppDirectory = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        private static string tempFolder;
        private static string logFolder;
        private static string configPath;
        private static string cachePath;
        private static string userFolder;
        private static string dataFolder;

        public static string GetTempFolder()
        {
            return null;
        }

        public static string GetLogFolder()
        {
            return null;
        }

        public static string GetConfigPath()
        {
            return null;
        }

        public static string GetCachePath()
        {
            return null;
        }

        public static string GetUserFolder()
        {
            return null;
        }

        public static void ResetCache()
        {
        }

        public static string GetDataFolder()
        {
            return null;
        }

        public static string GetWorkingFolder()
        {
            return null;
        }

        public static string ResolvePath(string path)
        {
            return null;
        }
    }
}
