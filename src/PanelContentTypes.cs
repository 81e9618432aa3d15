/*
 * Explicit values 0 to 7 keep stored integers stable if the members get reordered.
 */
namespace Melratra
{
    public enum PanelContentTypes
    {
        FilesAndFolders = 0,
        Drives = 1,
        Shares = 2,
        Computers = 3,
        WatchedFilesAndFolders = 4,
        SearchResults = 5,
        DeletedItems = 6,
        RecentlyModified = 7
    }
}
