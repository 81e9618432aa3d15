namespace Melratra
{
    /// <summary>
    /// Reads single column values of a file from the shell.
    /// </summary>
    internal static class ColumnExtractor
    {
        /// <summary>
        /// The shell's System.StorageProviderState of the item (OneDrive and other cloud sync
        /// roots) as a status glyph: cloud for online-only, a check for in sync, a pin for always
        /// kept on the device, sync arrows otherwise. Empty when the item has no such state.
        /// </summary>
        public static string GetOneDriveIcon(string path)
        {
            return ColumnsHelper.GetColumnOfFile2(path, "E77E90DF-6271-4F5B-834F-2DD1F245DDA4", 3);
        }
    }
}
