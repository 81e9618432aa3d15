using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    /// <summary>
    /// A folder item built from its FileSystemInfo.
    /// </summary>
    public class FolderData : FileFolderData
    {
        public FolderData(FileSystemInfo fileSystemInfo) : base(fileSystemInfo)
        {
        }
    }
}
