using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Melratra
{
    internal static class Compression
    {
        /// <summary>
        /// The preview text of a zip file: "(count)" and then the entry names, at most 200 and
        /// "..." after them. Throws when the file is not a readable zip, so the caller can try
        /// another reader.
        /// </summary>
        public static string GetFilesListFromZip(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                var lines = new List<string> { string.Format("({0})", zip.Entries.Count) };
                foreach (var entry in zip.Entries)
                {
                    if (lines.Count > 200)
                    {
                        lines.Add("...");
                        break;
                    }
                    lines.Add(entry.FullName);
                }
                return string.Join(Environment.NewLine, lines);
            }
        }
    }
}
