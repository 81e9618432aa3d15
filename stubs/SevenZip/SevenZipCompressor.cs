// Stands in for SevenZipSharp's SevenZipCompressor (namespace SevenZip): packs a dictionary of
// files into an archive stream through the served SharpSevenZip.
using System;
using System.Collections.Generic;
using System.IO;
using SharpSevenZip;

namespace SevenZip
{
    public class SevenZipCompressor : SevenZipBase
    {
        public OutArchiveFormat ArchiveFormat { get; set; }

        public CompressionLevel CompressionLevel { get; set; }

        public CompressionMethod CompressionMethod { get; set; }

        public CompressionMode CompressionMode { get; set; }

        public bool DirectoryStructure { get; set; }

        public bool PreserveDirectoryRoot { get; set; }

        /// <summary>
        /// Where the archive is built before it is written out; null keeps SharpSevenZip's own.
        /// </summary>
        public string TempFolderPath { get; set; }

        public event EventHandler<FileNameEventArgs> FileCompressionStarted;

        public event EventHandler<ProgressEventArgs> Compressing;

        public event EventHandler<EventArgs> CompressionFinished;

        /// <summary>
        /// Keys are the entry names inside the archive and values the paths of the files to pack.
        /// The events are raised while this runs.
        /// </summary>
        public void CompressFileDictionary(IDictionary<string, string> fileDictionary, Stream archiveStream)
        {
            var compressor = new SharpSevenZipCompressor
            {
                ArchiveFormat = EnumMap.To<SharpSevenZip.OutArchiveFormat>(ArchiveFormat),
                CompressionLevel = EnumMap.To<SharpSevenZip.CompressionLevel>(CompressionLevel),
                CompressionMethod = EnumMap.To<SharpSevenZip.CompressionMethod>(CompressionMethod),
                CompressionMode = EnumMap.To<SharpSevenZip.CompressionMode>(CompressionMode),
                DirectoryStructure = DirectoryStructure,
                PreserveDirectoryRoot = PreserveDirectoryRoot
            };

            if (TempFolderPath != null)
            {
                compressor.TempFolderPath = TempFolderPath;
            }

            compressor.FileCompressionStarted += (sender, e) =>
            {
                var args = new FileNameEventArgs();
                FileCompressionStarted?.Invoke(this, args);
                e.Cancel = args.Cancel;
            };
            compressor.Compressing += (sender, e) => Compressing?.Invoke(this, new ProgressEventArgs(e.PercentDone, e.PercentDelta));
            compressor.CompressionFinished += (sender, e) => CompressionFinished?.Invoke(this, e);

            compressor.CompressFileDictionary(fileDictionary, archiveStream);
        }
    }
}
