/*
 * Fills a parent directory with 1000 subfolders, each named with 10 random lowercase letters. Each
 * subfolder holds 1 to 10 .txt files, and each file contains 100 random lowercase letters. All
 * file system calls go through AlphaFS.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Melratra
{
    class Testing
    {
        internal static void CreateDummyFolders(string parentDirectory)
        {
            Random random = new Random();


            // A single Random instance is reused, so names within one run keep varying.
            for (int i = 0; i < 1000; i++)
            {
                string randomDirName = new string(Enumerable.Range(0, 10).Select(_ => (char)('a' + random.Next(26))).ToArray());
                string fullPath = Alphaleonis.Win32.Filesystem.Path.Combine(parentDirectory, randomDirName);
                Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(fullPath);

                // Next(1, 11) excludes its upper bound, so j starts between 1 and 10.
                for (int j = random.Next(1, 11); j > 0; j--)
                {
                    string randomFileName = new string(Enumerable.Range(0, 10).Select(_ => (char)('a' + random.Next(26))).ToArray()) + ".txt";
                    string filePath = Alphaleonis.Win32.Filesystem.Path.Combine(fullPath, randomFileName);
                    string content = new string(Enumerable.Range(0, 100).Select(_ => (char)('a' + random.Next(26))).ToArray());

                    // Create the file with the random content
                    Alphaleonis.Win32.Filesystem.File.WriteAllText(filePath, content);
                }
            }
        }
    }
}
