/*
 * Writes a binary file and a text file to the temp folder, reads both through
 * cHelperFiles.ReadFileContentAsync and deletes them afterwards.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// The text preview reads text files as text and leaves binary files to the icon or the shell
    /// preview.
    /// </summary>
    public class TextPreviewTests
    {
        [Fact]
        public async Task ABinaryFileGivesNoTextWhileATextFileDoes()
        {
            string binary = Path.Combine(Path.GetTempPath(), "TextPreviewTest-" + Guid.NewGuid().ToString("N") + ".bin");
            string text = Path.Combine(Path.GetTempPath(), "TextPreviewTest-" + Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllBytes(binary, new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00, 0x00, 0x00, 0x61, 0x62 });
            File.WriteAllText(text, "first line\r\nsecond line");
            try
            {
                // The .bin file gets the same 10000 limit as the text file, so only its content
                // decides the null.
                Assert.Null(await cHelperFiles.ReadFileContentAsync(binary, 10000, "", "\r"));
                Assert.Equal("first line\r\nsecond line", await cHelperFiles.ReadFileContentAsync(text, 10000, "", "\r"));
                // The text is 23 characters, under both the 10000 and the 300 limit, so the cut
                // after the first line comes from the last argument, not from the size.
                Assert.Equal("first line", await cHelperFiles.ReadFileContentAsync(text, 300, "", "\r", true));
            }
            finally
            {
                File.Delete(binary);
                File.Delete(text);
            }
        }
    }
}
