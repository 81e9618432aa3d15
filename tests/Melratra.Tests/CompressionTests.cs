/*
 * Builds a zip of 201 empty entries in the temp folder, checks the text
 * Compression.GetFilesListFromZip makes of it, and deletes the file afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The preview of a zip file lists its entries under their count, at most 200 of them.
    /// </summary>
    public class CompressionTests
    {
        [Fact]
        public void TheZipPreviewListsTheCountAndAtMost200Entries()
        {
            string path = Path.Combine(Path.GetTempPath(), "CompressionTest-" + Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                {
                    for (int i = 1; i <= 201; i++)
                        zip.CreateEntry("docs/file" + i + ".txt");
                }

                string[] lines = Compression.GetFilesListFromZip(path).Split(new[] { Environment.NewLine }, StringSplitOptions.None);

                Assert.Equal("(201)", lines[0]);
                Assert.Equal(Enumerable.Range(1, 200).Select(i => "docs/file" + i + ".txt"), lines.Skip(1).Take(200));
                Assert.Equal("...", lines[201]);
                // The count line, 200 names and the ellipsis make 202; with None a closing newline
                // would add an empty last line, so the text ends right after the ellipsis.
                Assert.Equal(202, lines.Length);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
