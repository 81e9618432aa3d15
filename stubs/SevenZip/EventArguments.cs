// Stands in for SevenZipSharp's event arguments (namespace SevenZip). The compressor and extractor
// fill them from SharpSevenZip's events and hand Cancel back to it.
using System;

namespace SevenZip
{
    /// <summary>
    /// Raised as a file starts to be packed; Cancel stops the compression.
    /// </summary>
    public class FileNameEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Raised as a file starts to be extracted; Cancel stops the extraction.
    /// </summary>
    public class FileInfoEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Raised when a file to extract already exists; Cancel keeps the existing file.
    /// </summary>
    public class FileOverwriteEventArgs : EventArgs
    {
        internal FileOverwriteEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// PercentDone is the whole progress (0 to 100); PercentDelta is the part added since the last
    /// event.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        internal ProgressEventArgs(byte percentDone, byte percentDelta)
        {
            PercentDone = percentDone;
            PercentDelta = percentDelta;
        }

        public byte PercentDone { get; }

        public byte PercentDelta { get; }
    }
}
