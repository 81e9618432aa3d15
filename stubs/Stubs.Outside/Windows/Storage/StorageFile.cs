// Stands in for the Windows Runtime Windows.Storage.StorageFile and StorageFolder: a file opened
// for reading, and a folder's subfolders listed, with System.IO.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public sealed class StorageFile
    {
        private readonly string path;

        private StorageFile(string path)
        {
            this.path = path;
        }

        public static Task<StorageFile> GetFileFromPathAsync(string path)
        {
            return Task.FromResult(new StorageFile(path));
        }

        /// <summary>
        /// Throws when the file cannot be opened. Other programs may keep writing to it.
        /// </summary>
        public Task<Stream> OpenStreamForReadAsync()
        {
            return Task.FromResult<Stream>(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }
    }

    public sealed class StorageFolder
    {
        private StorageFolder(DirectoryInfo directory)
        {
            Path = directory.FullName;
            DisplayName = directory.Name;
        }

        public string Path { get; }

        public string DisplayName { get; }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return Task.FromResult(new StorageFolder(new DirectoryInfo(path)));
        }

        /// <summary>
        /// Lists the subfolders on a worker thread; throws when the folder cannot be read.
        /// </summary>
        public Task<IReadOnlyList<StorageFolder>> GetFoldersAsync()
        {
            return Task.Run(() => (IReadOnlyList<StorageFolder>)new DirectoryInfo(Path).GetDirectories().Select(d => new StorageFolder(d)).ToList());
        }
    }
}
