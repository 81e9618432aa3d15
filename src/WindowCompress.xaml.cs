/*
 * Zips the given files into a randomly named temporary file beside the first item while the user
 * types the archive name, then renames or deletes that file. Init starts compression. When
 * compression finishes, CompressingDone waits on FilenameTokenSource, which OK or Cancel cancels.
 * The temp file is therefore handled only once both the archive and the user's choice exist, and
 * CancelZipTokenSource decides between moving it to the chosen .zip name and deleting it.
 * OnClosing blocks closing until that step sets Finished, unless Terminate is called first.
 */
using Alphaleonis.Win32.Filesystem;
using SevenZip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Melratra
{
    public partial class WindowCompress : Window
    {
        private CancellationTokenSource FilenameTokenSource;
        private CancellationTokenSource CancelZipTokenSource;
        private bool Finished = false;

        private String Location = "";
        private String FilenameFinal = "";
        private String FilenameTemp = "";
        private bool preventClose = true;

        public WindowCompress()
        {
            InitializeComponent();

            cb_Format.ItemsSource = Enum.GetNames(typeof(OutArchiveFormat));
            cb_Format.SelectedIndex = 1;

            FileNameTXT.Focus();
        }

        private void cmp_Compressing(object sender, ProgressEventArgs e)
        {
            // Progress arrives as increments, so the increments are added up. CompressionFinished
            // resets the bar to zero.
            pb_Compress.Value += e.PercentDelta;
        }

        private void cmp_FileCompressionStarted(object sender, FileNameEventArgs e)
        {
        }

        private void cmp_CompressionFinished(object sender, EventArgs e)
        {
            pb_Compress.Value = 0;
            CompressingDone();
        }

        private async void CompressingDone()
        {
            try
            {
                // An infinite delay that ends only when FilenameTokenSource is cancelled, that is
                // once the user pressed OK or Cancel. The expected TaskCanceledException is
                // swallowed.
                await Task.Delay(-1, FilenameTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
            }
            try
            {
                // This is checked after the wait, which is why Cancel_Click cancels this source
                // before releasing the wait. Failures of the delete or move are ignored, and the
                // window still closes.
                if (CancelZipTokenSource.IsCancellationRequested)
                {
                    Alphaleonis.Win32.Filesystem.File.Delete(FilenameTemp);
                }
                else
                {
                    Alphaleonis.Win32.Filesystem.File.Move(FilenameTemp, FilenameFinal);
                }
            }
            catch
            {
            }
            // Must be set before Close, or OnClosing would cancel the close.
            Finished = true;
            Close();
        }

        public void Init(List<string> filesToArchive)
        {
            var executingLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string pathTo7zDll;

            if (Environment.Is64BitProcess)
            {
                // Picks the 7-Zip native library that matches the process bitness, from the
                // program's own folder.
                pathTo7zDll = Path.Combine(executingLocation, "7z64.dll");
            }
            else
            {
                pathTo7zDll = Path.Combine(executingLocation, "7z.dll");
            }

            //Path of the 7zip library.
            SevenZipCompressor.SetLibraryPath(pathTo7zDll);

            // Both sources are created before the early exit below because CompressingDone reads
            // them on every path.
            FilenameTokenSource = new CancellationTokenSource();
            CancelZipTokenSource = new CancellationTokenSource();

            // Only the first path is checked. On failure, compression is skipped and the window
            // goes straight to waiting for OK or Cancel before it closes.
            if (cHelperFiles.ContainsInvalidFilenameCharacters(filesToArchive[0]))
            {
                MyEventAggregator.LogError2(Properties.Resources.MSG_E_InvalidCharactersInName, filesToArchive[0]);
                CompressingDone();
                return;
            }

            Location = Path.GetDirectoryName(filesToArchive[0]);
            Random r = new Random();
            int n = r.Next(int.MaxValue);
            // The temp name is a fixed prefix plus a random non-negative int, for example
            // MelratraTempArchive123456. FileMode.Create overwrites any file of that name.
            FilenameTemp = Path.Combine(Location, "MelratraTempArchive" + n);
            using (System.IO.FileStream f = new System.IO.FileStream(FilenameTemp, System.IO.FileMode.Create))
            {
                SevenZipCompressor compressor = new SevenZipCompressor
                {
                    CompressionMethod = CompressionMethod.Default,
                    CompressionLevel = CompressionLevel.Normal,
                    CompressionMode = CompressionMode.Create,
                    DirectoryStructure = true,
                    PreserveDirectoryRoot = false,
                    ArchiveFormat = OutArchiveFormat.Zip
                };

                compressor.Compressing += cmp_Compressing;
                compressor.FileCompressionStarted += cmp_FileCompressionStarted;
                compressor.CompressionFinished += cmp_CompressionFinished;

                // Keys are entry names inside the archive and values are source paths. Plain files
                // go at the archive root under their file name, so a second item with the same
                // entry name makes Add throw.
                var dictionary = new Dictionary<string, string>();
                foreach (var path in filesToArchive)
                {
                    if (cHelperFiles.IsFile(path))
                        dictionary.Add(Path.GetFileName(path), path);
                    else
                        AddFilesFromDirectoryToDictionary(dictionary, path);
                }

                compressor.CompressFileDictionary(dictionary, f);
            }

        }

        /// <summary>
        /// Adds every file under the directory, recursively. Each file is keyed by its path
        /// relative to the directory's parent, so the directory name stays the top folder; for
        /// example C:\work\src\a\b.cs becomes src\a\b.cs. Empty folders add nothing. Trimming the
        /// backslash and then adding one gives a single separator whether the parent is C:\ or
        /// C:\work.
        /// </summary>
        private static void AddFilesFromDirectoryToDictionary(Dictionary<string, string> filesDictionary, string pathToDirectory)
        {
            var directory = new DirectoryInfo(pathToDirectory);
            var files = directory.GetFiles("*.*", System.IO.SearchOption.AllDirectories);

            //CompressFileDictionary doesn't get me an error if I don't strip the path so I have to do that for some reason....
            foreach (var file in files)
                filesDictionary.Add(file.FullName.Replace(directory.Parent.FullName.TrimEnd('\\') + "\\", ""), file.FullName);
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The candidate .zip path is kept in a local variable; the temp file name field is not
            // changed here.
            var FilenameTemp = Path.Combine(Location, FileNameTXT.Text + ".zip");

            // If the target already exists, the dialog stays open so another name can be typed,
            // and the wait in CompressingDone stays pending.
            if ( cHelperFiles.FileExists(FilenameTemp))
            {
                MessageBox.Show("File exists");
                return;
            }

            FilenameFinal = FilenameTemp;

            // Releases CompressingDone, which moves the temp file to this name once compression
            // has finished.
            FilenameTokenSource.Cancel();
            statusPanel.Visibility = Visibility.Visible;
            dialog.Visibility = Visibility.Collapsed;
        }

        public void Terminate()
        {
            // Clears preventClose so the window can close even while compression is still pending.
            preventClose = false;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !Finished && preventClose;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The zip source is cancelled before the wait is released, so that CompressingDone
            // sees the cancellation and deletes the temp file instead of moving it.
            CancelZipTokenSource.Cancel();
            FilenameTokenSource.Cancel();;
        }
    }
}
