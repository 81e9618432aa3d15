using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    /// <summary>
    /// A file or folder on disk as the file lists show it. All it shows comes from
    /// FileFolderDataBase; this class ties the item to its FileSystemInfo.
    /// </summary>
    public class FileFolderData : FileFolderDataBase
    {
        public FileFolderData(FileSystemInfo fileSystemInfo)
        {
            fsi = fileSystemInfo;
        }
    }
}
