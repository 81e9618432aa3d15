using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    /// <summary>
    /// A file item built straight from a FileSystemInfo, such as the sample file of the settings
    /// preview or a ghost entry in a file list.
    /// </summary>
    public class FileData : FileFolderData
    {
        public FileData(FileSystemInfo fileSystemInfo) : base(fileSystemInfo)
        {
        }

        /// <summary>
        /// Takes a System.IO entry and keeps it as the AlphaFS entry of the same kind and path.
        /// </summary>
        public FileData(System.IO.FileSystemInfo fileSystemInfo) : base(fileSystemInfo is System.IO.DirectoryInfo
            ? new DirectoryInfo(fileSystemInfo.FullName)
            : (FileSystemInfo)new FileInfo(fileSystemInfo.FullName))
        {
        }
    }
}
