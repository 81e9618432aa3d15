/*
 * Holds a single-file copy, a batch operation that takes a StringCollection of paths, a
 * destination and a Melratra.FileOperations mode, and a rename built from path, name and extension
 * parts.
 */
using System.Collections.Specialized;
using Melratra;

namespace FileOperations
{
    internal class FileOperator
    {
        public static void CopyFile(string sourcePath, string targetPath)
        {
        }

        public static void ProcessFiles(StringCollection files, string destination, Melratra.FileOperations mode, FilesListBox listing = null)
        {

        }

        public void ApplyRename(string path, string name, string extension)
        {
        }
    }
}
