namespace Melratra
{
    /// <summary>
    /// An entry of the recently modified list: a file or folder that a drive watcher saw created
    /// or changed. It shows like a file on disk but is known by its path only.
    /// </summary>
    public class FitemMod : FileFolderDataBase
    {
        public override FItemTypes ItemType => FItemTypes.Mod;

        public FitemMod(string fullPath)
        {
            FullPath = fullPath;
        }
    }
}
