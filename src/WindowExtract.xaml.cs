/*
 * Shows a window that extracts one archive with the SevenZip library and reports its progress.
 * Init waits on a semaphore shared by every instance, so only one extraction runs at a time. It
 * then does the work on a separate thread, which talks back to the UI through the Dispatcher for
 * progress, overwrite prompts, password prompts, errors and closing. Closing the window while
 * extraction runs cancels the token and keeps the window open. A password retry calls Init again,
 * and that call waits until the current thread's finally block releases the semaphore.
 */
using SevenZip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using Serilog;
using System.Windows.Threading;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Input;
using Melratra.Properties;
using System.Windows.Controls.Primitives;

namespace Melratra
{
    public partial class WindowExtract : Window
    {
        /// <summary>
        /// True only while the extractor is running, so that OnClosing turns a close request into a
        /// cancellation instead of closing at once.
        /// </summary>
        bool extractionStarted;
        /// <summary>
        /// Set once the user answers Yes to an overwrite prompt, after which later file conflicts
        /// are no longer asked about.
        /// </summary>
        bool replaceAll;
        /// <summary>
        /// Cancelled by OnClosing, which stops a pending WaitAsync and makes FileExtractionStarted
        /// cancel further files.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Static with a count of one, so it is shared by every WindowExtract and lets a single
        /// extraction hold the library at a time.
        /// </summary>
        internal static SemaphoreSlim semaphoreSlim7Zip = new SemaphoreSlim(1, 1);

        public WindowExtract()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Async void, so callers cannot await it. It returns as soon as the worker thread starts,
        /// and a cancelled wait ends it quietly through OperationCanceledException.
        /// </summary>
        public async void Init(string archiveFullPath, string outputpath, string password)
        {
            string archiveName = Path.GetFileName(archiveFullPath);
            StatusTXT.Text = Title = string.Format(Properties.Resources.Archive_WaitingToExtract, archiveName);

            //allow only one extraction at a time

            try
            {
                // Closing the window while it waits here throws OperationCanceledException, so the
                // window never queues an extraction once it has been closed.
                await semaphoreSlim7Zip.WaitAsync(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            string fullpath;
            // The native library is loaded from the same folder as this assembly, and the file
            // picked must match the process bitness: 7z64.dll for 64-bit, otherwise 7z.dll.
            string dllfolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (Environment.Is64BitProcess)
                fullpath = Path.Combine(dllfolder, "7z64.dll");
            else
                fullpath = Path.Combine(dllfolder, "7z.dll");

            // Taskbar progress is optional, and any failure while setting it up is ignored so that
            // extraction still goes ahead.
            if (Settings.Default.TaskbarDisplayEnabled)
            {
                try
                {
                    TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo();
                    TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    TaskbarItemInfo.ProgressValue = 0;
                }
                catch (Exception)
                {
                }
            }



            StatusTXT.Text = Title = String.Format(Properties.Resources.Archive_Extracting, Path.GetFileName(archiveFullPath));

            Log.Information("Extracting archive " + archiveFullPath);

            // The blocking SevenZip calls run here, off the UI thread, so every UI change inside
            // is marshalled through the Dispatcher.
            Thread t = new Thread(() =>
            {
                //SevenZip compression library
                try
                {

                    SevenZipCompressor.SetLibraryPath(fullpath);
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                    MyEventAggregator.LogError2("Unable to set 7z library path. OC may not have not have access rights or 7z64.dll is missing", "");
                    // This path returns before the later try/finally, so the semaphore has to be
                    // released here for the next extraction to start.
                    semaphoreSlim7Zip.Release();
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        Close();
                    });
                    return;
                }


                try
                {
                    using (SevenZipExtractor sze = new SevenZipExtractor(archiveFullPath, password))
                    {
                        bool result = true;
                        // When the setting is off, result stays true and extraction starts without
                        // the integrity check. A failed check is treated as a missing or wrong
                        // password.
                        if (Settings.Default.CheckArchiveBeforeExtracting)
                        {
                            result = sze.Check();
                        }

                        if (result)
                        {
                            // Checked before each file, so a cancel takes effect at the next file
                            // boundary, not partway through a file.
                            sze.FileExtractionStarted += (s, e) =>
                            {
                                if (cancellationTokenSource.IsCancellationRequested)
                                    e.Cancel = true;
                            };
                            sze.PreserveDirectoryStructure = true;

                            sze.Extracting += sze_Extracting;
                            sze.FileExists += Sze_FileExists;

                            sze.ExtractionFinished += sze_ExtractionFinished;
                            // Set just before extraction so that a close from now on only requests
                            // cancellation.
                            extractionStarted = true;
                            sze.ExtractArchive(outputpath);
                        }
                        else
                        {
                            // Prompts for a password only when none was given. Otherwise the
                            // failure is reported as a wrong password or a bad archive.
                            this.Dispatcher?.BeginInvoke(() =>
                            {
                                if (string.IsNullOrEmpty(password))
                                {
                                    WindowTextInput td = new WindowTextInput(Properties.Resources.EnterPassword, "");
                                    td.Owner = Window.GetWindow(this);
                                    if (td.ShowDialog() == true && td.ResponseText != string.Empty)
                                    {
                                        password = td.ResponseText;
                                        // The retry awaits the semaphore, which this thread still
                                        // holds until its finally block runs, so the new attempt
                                        // starts only after this one has fully ended.
                                        Init(archiveFullPath, outputpath, password);
                                    }
                                    else
                                    {
                                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_UnableToExtract, archiveName);
                                        extractionStarted = false;
                                        Close();
                                    }
                                }
                                else
                                {

                                    string message = "Wrong password or invalid archive. Integrity check failed";
                                    SimpleMessageBox diag = new SimpleMessageBox(message, MessageBoxButton.OK, Properties.Resources.Error);

                                    diag.ShowDialog();
                                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_UnableToExtract, archiveName);
                                    extractionStarted = false;
                                    Close();
                                }
                            });
                        }
                    }
                }
                catch (DirectoryNotFoundException dex)
                {

                    this.Dispatcher?.BeginInvoke(() =>
                    {
                        // Reports the output path and its length to help the user judge path
                        // length, for example 40 characters for a 40-character folder.
                        string message = string.Format("Error extracting files!<br/>If the resulting file path is longer than Windows supported 260 characters you will have to extract it closer to the root of the drive.<br/>Current output path <br/>{0} already has {1} characters<br/>Try extracting closer to drive root (ex: C:\\temp)<br/>The Full error is:<br/>", outputpath, outputpath.Length);

                        SimpleMessageBox diag = new SimpleMessageBox(message + dex.TrimException(), MessageBoxButton.OK, Properties.Resources.Error);
                        diag.ShowDialog();
                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_UnableToExtract, archiveName);
                        extractionStarted = false;
                        Close();

                    });
                }
                catch (Exception ex)
                {
                    this.Dispatcher?.BeginInvoke(() =>
                    {
                        Log.Error(ex.Message);
                        string message = ex.Message;
                        try
                        {
                            // A password error is detected only by a case-sensitive "password"
                            // substring in the exception message.
                            if (message.Contains("password"))
                            {
                                if (string.IsNullOrEmpty(password))
                                {
                                    WindowTextInput td = new WindowTextInput(Properties.Resources.EnterPassword, "");
                                    try { td.Owner = Window.GetWindow(this); } catch { }
                                    if (td.ShowDialog() == true && td.ResponseText != string.Empty)
                                    {
                                        password = td.ResponseText;
                                        // Cleared before the retry so the new Init starts from the
                                        // not-started state. The return skips the close below and
                                        // keeps this window open.
                                        extractionStarted = false;
                                        Init(archiveFullPath, outputpath, password);
                                        return;
                                    }
                                }
                                else
                                {
                                    message = Properties.Resources.DLG_E_ArchiveWrongPassword;
                                    SimpleMessageBox diag = new SimpleMessageBox(message, MessageBoxButton.OK, Properties.Resources.Error);

                                    diag.ShowDialog();
                                }
                            }
                            else
                            {

                                message = Properties.Resources.MSG_E_UnableToExtract + Environment.NewLine + ex.TrimException();

                                SimpleMessageBox diag = new SimpleMessageBox(message, MessageBoxButton.OK, Properties.Resources.Error);

                                diag.ShowDialog();
                            }
                        }
                        catch (Exception e)
                        {
                            Telemetry.TrackException(e);
                        }

                        MyEventAggregator.LogError2(Properties.Resources.MSG_E_UnableToExtract, archiveName);
                        extractionStarted = false;
                        Close();
                    });
                }
                finally
                {
                    //Allow next extraction
                    semaphoreSlim7Zip.Release();
                }


            });
            // A foreground thread, so the process keeps running until the extraction ends, even if
            // every window is closed.
            t.IsBackground = false;
            t.Start();
        }

        /// <summary>
        /// Called on the extraction thread. Dispatcher.Invoke blocks that thread until the user
        /// answers the prompt.
        /// </summary>
        private void Sze_FileExists(object sender, FileOverwriteEventArgs e)
        {
            if (replaceAll)
                return;

            this.Dispatcher.Invoke(new Action(() =>
            {
                SimpleMessageBox diag = new SimpleMessageBox(string.Format(Properties.Resources.Archive_FileExistsAskToReplace, e.FileName), MessageBoxButton.YesNo, null);
                diag.Owner = this;
                // Yes sets replaceAll so later conflicts pass unasked. No sets Cancel on this
                // event's args.
                if (diag.ShowDialog() == true)
                    replaceAll = true;
                else
                {
                    e.Cancel = true;
                }
            }), DispatcherPriority.Background);

        }

        /// <summary>
        /// Clears extractionStarted before Close so that OnClosing lets the window close instead of
        /// cancelling again.
        /// </summary>
        private void sze_ExtractionFinished(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                extractionStarted = false;
                Close();
            }));
        }

        /// <summary>
        /// While extraction runs, the close is refused and the token is cancelled. The window then
        /// closes later, once extractionStarted is cleared, for example by sze_ExtractionFinished.
        /// Otherwise the token is still cancelled so a pending semaphore wait stops.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (extractionStarted)
            {
                cancellationTokenSource.Cancel();
                e.Cancel = true;
                StatusTXT.Text = Title = Properties.Resources.Archive_CancellingExtraction;
            }
            else
            {
                cancellationTokenSource.Cancel();
                base.OnClosing(e);
            }
        }


        /// <summary>
        /// Progress updates are queued at Background priority, so they do not block the extraction
        /// thread.
        /// </summary>
        void sze_Extracting(object sender, ProgressEventArgs e)
        {
            this.Dispatcher?.BeginInvoke(() =>
            {
                pb.Value = e.PercentDone;
                if (Settings.Default.TaskbarDisplayEnabled)
                {
                    try
                    {
                        TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                        // PercentDone runs from 0 to 100 while the taskbar expects 0 to 1. For
                        // example, 45 becomes 0.45.
                        TaskbarItemInfo.ProgressValue = e.PercentDone / 100.0;
                    }
                    catch (Exception)
                    {
                    }
                }
            }, DispatcherPriority.Background);
        }



        public bool HasPassword(string path)
        {
            bool result = false;
            return result;
        }

        void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove throws if the left button is no longer pressed, and that exception is
        /// swallowed.
        /// </summary>
        void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds a text preview of an archive: the file count in parentheses, then at most 200
        /// names, one per line. It returns an empty string if the library cannot be set up, or a
        /// read-error message if the archive cannot be read.
        /// </summary>
        internal static string GetListOfFilesFromArchive(string archiveFullPath)
        {
            //SevenZip compression library
            try
            {
                string fullpath;
                string dllfolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                if (Environment.Is64BitProcess)
                    fullpath = Path.Combine(dllfolder, "7z64.dll");
                else
                    fullpath = Path.Combine(dllfolder, "7z.dll");

                SevenZipCompressor.SetLibraryPath(fullpath);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }

            try
            {
                List<string> listFiles = new List<string>();
                int itemNum = 0;
                // The stream is opened read-only and shared for reading, writing and deleting, so
                // other processes can still use the file while it is listed.
                using var expr = new FileStream(archiveFullPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
                // An empty password is passed, so encrypted archives may fail here and come back
                // as the read-error text.
                using var sevenZipExtractor = new SevenZipExtractor(expr, "");
                listFiles.Add(string.Format("({0})", sevenZipExtractor.FilesCount.ToString()));
                foreach (var fileName in (IEnumerable<string>)sevenZipExtractor.ArchiveFileNames)
                {
                    itemNum++;
                    // itemNum is raised before the test. With 250 files, names 1 to 200 are added,
                    // then "..." goes in at the 201st and the loop stops, giving 202 lines with
                    // the count. With exactly 200 files no "..." is added.
                    if (itemNum > 200)
                    {
                        listFiles.Add("...");
                        break;
                    }
                    listFiles.Add(fileName);
                }
                return string.Join(Environment.NewLine, (IEnumerable<string>)listFiles);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return Properties.Resources.ArchiveReadError + Environment.NewLine + ex.Message;
            }

        }
    }
}
