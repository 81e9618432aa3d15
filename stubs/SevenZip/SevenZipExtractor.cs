// Stands in for SevenZipSharp's SevenZipExtractor (namespace SevenZip): opens an archive, with a
// password, and checks, lists or extracts it through the served SharpSevenZip.
using System;
using System.Collections.ObjectModel;
using System.IO;
using SharpSevenZip;

namespace SevenZip
{
    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly SharpSevenZipExtractor extractor;

        public SevenZipExtractor(string archiveFullName, string password)
            : this(new SharpSevenZipExtractor(archiveFullName, password))
        {
        }

        public SevenZipExtractor(Stream archiveStream, string password)
            : this(new SharpSevenZipExtractor(archiveStream, password))
        {
        }

        private SevenZipExtractor(SharpSevenZipExtractor extractor)
        {
            this.extractor = extractor;

            extractor.FileExtractionStarted += (sender, e) =>
            {
                var args = new FileInfoEventArgs();
                FileExtractionStarted?.Invoke(this, args);
                e.Cancel = args.Cancel;
            };
            extractor.FileExists += (sender, e) =>
            {
                var args = new FileOverwriteEventArgs(e.FileName);
                FileExists?.Invoke(this, args);
                e.Cancel = args.Cancel;
            };
            extractor.Extracting += (sender, e) => Extracting?.Invoke(this, new ProgressEventArgs(e.PercentDone, e.PercentDelta));
            extractor.ExtractionFinished += (sender, e) => ExtractionFinished?.Invoke(this, e);
        }

        public event EventHandler<FileInfoEventArgs> FileExtractionStarted;

        public event EventHandler<FileOverwriteEventArgs> FileExists;

        public event EventHandler<ProgressEventArgs> Extracting;

        public event EventHandler<EventArgs> ExtractionFinished;

        public bool PreserveDirectoryStructure
        {
            get => extractor.PreserveDirectoryStructure;
            set => extractor.PreserveDirectoryStructure = value;
        }

        public uint FilesCount => extractor.FilesCount;

        /// <summary>
        /// The entry names, folders included, as stored in the archive.
        /// </summary>
        public ReadOnlyCollection<string> ArchiveFileNames => extractor.ArchiveFileNames;

        /// <summary>
        /// Tests the archive; false when it is damaged or the password is wrong.
        /// </summary>
        public bool Check()
        {
            return extractor.Check();
        }

        public void ExtractArchive(string directory)
        {
            extractor.ExtractArchive(directory);
        }

        public void Dispose()
        {
            extractor.Dispose();
        }
    }
}
