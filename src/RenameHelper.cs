namespace Melratra
{
    /// <summary>
    /// What follows a file or folder when it gets a new path: its colour tag (with the tags of
    /// everything inside a folder) and the favorites that point at it.
    /// </summary>
    internal static class RenameHelper
    {
        public static void UpdateTagsAndPaths(string oldPath, string newPath, bool isFolder = false)
        {
            DatabaseSingleton.UpdateTagIfAvailable(oldPath, newPath);
            if (isFolder)
                DatabaseSingleton.UpdateTagsOfAllChildren(oldPath, newPath);
            FavoritesSingleton.Instance.UpdateFavPath(oldPath, newPath);
        }
    }
}
