// Stands in for SimpleHelpers.FileEncoding: guesses the text encoding of some bytes with the served
// Ude.NetStandard (Mozilla's universal charset detector).
using System;
using System.Text;
using Ude;

namespace SimpleHelpers
{
    public static class FileEncoding
    {
        /// <summary>
        /// Null when no encoding is recognised, or when .NET does not know the one found.
        /// </summary>
        public static Encoding DetectFileEncoding(byte[] content)
        {
            var detector = new CharsetDetector();
            detector.Feed(content, 0, content.Length);
            detector.DataEnd();

            if (detector.Charset == null)
            {
                return null;
            }

            try
            {
                return Encoding.GetEncoding(detector.Charset);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
