using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Melratra.Helpers
{
    /// <summary>
    /// Resolves a symbolic link or junction to the final path of what it points at.
    /// </summary>
    internal class SymbolicLinkHelper
    {
        // Constants
        private const uint FILE_READ_EA = 8; // Read extended attributes
        private const uint FILE_SHARE_READ = 1;
        private const uint FILE_SHARE_WRITE = 2;
        public const uint FILE_SHARE_DELETE = 4;
        private const uint OPEN_EXISTING = 3;
        // flags for CreateFile:
        private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000; // necessary for opening a directory

        private const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400; // to detect reparse points
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010; // to check if it's a directory

        // P/Invoke declarations
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        // ReSharper disable once InconsistentNaming
        private static extern IntPtr CreateFile(
            string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition,
            uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        // ReSharper disable once InconsistentNaming
        private static extern uint GetFinalPathNameByHandle(
            IntPtr hFile, [Out] StringBuilder lpszFilePath, uint cchFilePath, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        // Method to retrieve the target of a symbolic link or junction
        public static string GetSymbolicLinkTarget(string symlinkPath)
        {
            // The backup-semantics flag is what lets directories and junctions be opened. Without
            // the open-reparse-point flag the open follows the link, so the handle refers to the
            // target. Full sharing keeps the open from failing while others hold the file.
            IntPtr fileHandle = CreateFile(symlinkPath, FILE_READ_EA,
                FILE_SHARE_READ | FILE_SHARE_WRITE | FILE_SHARE_DELETE,
                IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);

            if (fileHandle == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                StringBuilder targetPath = new StringBuilder(1024);
                // Flags 0 asks for the normalized path with a drive letter.
                uint result = GetFinalPathNameByHandle(fileHandle, targetPath, (uint)targetPath.Capacity, 0);

                if (result == 0)
                {
                    return null;
                }

                // The "\\?\" prefix is removed, so "\\?\C:\Data" becomes "C:\Data",
                // and "\\?\UNC\server\share" becomes "\\server\share".
                return targetPath.ToString().Replace(@"\\?\UNC\", @"\\").Replace(@"\\?\", "");
            }
            finally
            {
                // The handle is closed on every path after a successful open.
                CloseHandle(fileHandle);
            }
        }

    }
}
