/*
 * Fills a WPF details pane with the name, type, dates, attributes, age, size and metadata of the
 * item bound to FileToShowDetails. A change of that property runs OnFileToShowDetailsChanged,
 * which stores a ShallowCopy result in FileClone and passes it to ParseFile. ParseFile writes the
 * fixed fields at once. For a folder whose size is not cached it starts GetFolderSize, and for a
 * file it starts TryGetMetadata. Both background paths share one CancellationTokenSource and wait
 * briefly so that fast selection changes cancel them. Their results return through the dispatcher
 * and are applied only if FileClone still has the same path.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Jam.Shell;
using System.Collections.Generic;
using Melratra.Properties;
using Alphaleonis.Win32.Filesystem;

namespace Melratra
{
    /// <summary>
    /// Logica di interazione per FileDetailsControl.xaml
    /// </summary>
    public partial class FileDetailsControl : UserControl
    {
        /// <summary>
        /// Shared by GetFolderSize and TryGetMetadata. Each of them cancels and disposes the
        /// previous source before creating its own, so starting one kind of lookup also cancels a
        /// pending lookup of the other kind. ParseFile and Clear cancel it too.
        /// </summary>
        CancellationTokenSource _folderSizeTokenSource;
        /// <summary>
        /// The item currently displayed. Background folder-size and metadata results compare their
        /// path with FileClone.FullPath and are dropped when it differs or is null; Clear sets it
        /// to null.
        /// </summary>
        public FileFolderDataBase FileClone;

        public FileDetailsControl()
        {
            InitializeComponent();
        }

        #region Pin

        /// <summary>
        /// Bindable source of the pane; each change runs OnFileToShowDetailsChanged, which decides
        /// whether the pane is parsed again.
        /// </summary>
        public static readonly DependencyProperty FileToShowDetailsProperty = DependencyProperty.Register("FileToShowDetails", typeof(FileFolderDataBase), typeof(FileDetailsControl), new PropertyMetadata(new PropertyChangedCallback(OnFileToShowDetailsChanged)));
        public FileFolderDataBase FileToShowDetails { get { return (FileFolderDataBase)GetValue(FileToShowDetailsProperty); } set { SetValue(FileToShowDetailsProperty, value); } }

        #endregion

        /// <summary>
        /// Refreshes the fields for file by writing the controls directly. The recycle bin and the
        /// computer root are handled first and return early, setting only the name and type.
        /// </summary>
        public void ParseFile(FileFolderDataBase file)
        {
            // Removes the previous item's metadata rows first, so they never stay next to the new
            // item's fields, even on the early returns below.
            ClearMetadata();

            try
            {
                // Stops a pending folder-size or metadata lookup of the previous item. The source
                // is only cancelled here; the next lookup disposes it.
                _folderSizeTokenSource?.Cancel();
                // Reading FSI.Name can throw for names that Windows rejects, which is why this
                // check sits inside the try.
                if (file.FSI.Name == "%RecycleBin%")
                {
                    Clear();
                    FileName.Text = Melratra.Properties.Resources.RecycleBin;
                    FileType.Text = Melratra.Properties.Resources.SpecialFolder;
                    return;
                }
            }
            catch (Exception e)
            {
                // Only an exception whose text mentions CheckInvalidPathChars clears the other
                // fields. For any other exception the previous item's fields stay and only
                // FileName shows the message.
                if (e.ToString().Contains("CheckInvalidPathChars"))
                {
                    Clear();
                }
                FileName.Text = "File contains invalid characters for Windows and cannot be displayed";
                return;
            }
            // A full path of \\.\ stands for the computer node, which shows the machine name
            // instead of file data.
            if (file.FSI.FullName == "\\\\.\\")
            {
                Dispatcher.Invoke(() =>
                {
                    Clear();
                    FileName.Text = Environment.MachineName;
                    FileType.Text = Melratra.Properties.Resources.Computer;

                });
                return;
            }
            FileName.Text = file.FileName + file.Extension;
            // Both warnings start hidden so that a warning left by the previous item disappears;
            // the branches below show them again when they apply.
            FolderWarning.Visibility = Visibility.Collapsed;
            FileNameWarning.Visibility = Visibility.Collapsed;


            if (file.IsFolder)
            {
                FileType.Text = Melratra.Properties.Resources.FileType_Folder;

                // Paths longer than 260 characters show the long-path warning, with a
                // folder-specific tooltip here and a file-specific one in the file branch.
                if (file.FullPath.Length > 260)
                {
                    FileNameWarning.Visibility = Visibility.Visible;
                    FileNameWarning.ToolTip = Melratra.Properties.Resources.PathTooLong_TT;
                }
                // Paths under \\wsl, matched case-insensitively, get the manual-refresh warning.
                if (file.FullPath.StartsWith(@"\\wsl", StringComparison.OrdinalIgnoreCase))
                {
                    FolderWarning.Visibility = Visibility.Visible;
                    FolderWarning.ToolTip = Melratra.Properties.Resources.WSL_ManualRefreshWarning_TT;
                }


            }
            else
            {
                if (file.FullPath.Length > 260)
                {
                    FileNameWarning.Visibility = Visibility.Visible;
                    FileNameWarning.ToolTip = Melratra.Properties.Resources.PathTooLongFile_TT;
                }
                // For files the type text is derived from the full path by
                // cHelperFiles.FullPathToTypeConverter.
                FileType.Text = cHelperFiles.FullPathToTypeConverter(file.FullPath);

            }
            try
            {
                // Joins the date and time formats from settings with two spaces. If the format is
                // invalid or a time cannot be read, the call throws and both fields show -.
                string formatString = Melratra.Properties.Settings.Default.DateFormat + "  " + Melratra.Properties.Settings.Default.TimeFormat;
                // A year of 1600 is treated as no date and leaves the field empty.
                Created.Text = file.FSI.CreationTime.Year == 1600 ? "" : file.FSI.CreationTime.ToString(formatString);
                Modified.Text = file.FSI.LastWriteTime.Year == 1600 ? "" : file.FSI.LastWriteTime.ToString(formatString);
            }
            catch
            {
                Created.Text = "-";
                Modified.Text = "-";
            }

            try
            {
                // The attribute text comes from cHelper.GetFileAttributesFormatted; any failure
                // shows - instead.
                var attrInfo = cHelper.GetFileAttributesFormatted(file.FSI);
                FileAttributes.Text = attrInfo;
            }
            catch
            {
                FileAttributes.Text = "-";
            }

            FileAge.Text = file.FileDateRelative;

            if (file.IsFolder)
            {
                // Folders hide the exact byte count and show only the MB and MiB rows.
                FileSize.Visibility = Visibility.Collapsed;
                FileSizeLabel.Visibility = Visibility.Collapsed;

                // Cached states avoid a new lookup. Set reuses FolderSizeLong, and NoValue shows
                // the no-access mark through the -1 sentinel. Any other state shows a placeholder
                // and starts GetFolderSize, which fills the rows later.
                if (file.FolderSizeState == FolderSizeState.Set)
                {
                    SetFolderSize(file.FolderSizeLong);
                }
                else if (file.FolderSizeState == FolderSizeState.NoValue)
                {
                    SetFolderSize(-1);
                }
                else
                {
                    FileSizeMB.Text = Melratra.Properties.Resources.CalculatingFolderSize;
                    FileSizeMiB.Text = Melratra.Properties.Resources.CalculatingFolderSize;
                    this.GetFolderSize(file.FullPath);
                }
            }
            else
            {
                #region General
                FileSize.Visibility = Visibility.Visible;
                FileSizeLabel.Visibility = Visibility.Visible;
                // Exact byte count followed by a thin space (U+2009) and the SizeB resource text.
                FileSize.Text = file.FileSizeLong.ToString() + "\u2009" + Melratra.Properties.Resources.SizeB;

                FileSizeMB.Text = GetFriendlierMBSize(true, file.FileSizeLong, false);
                FileSizeMiB.Text = GetFriendlierMBSize(true, file.FileSizeLong, true);
                // The tooltips are reset because a folder shown earlier may have left the
                // no-access tooltip on these fields.
                FileSize.ToolTip = null;
                FileSizeMB.ToolTip = null;
                FileSizeMiB.ToolTip = null;



                // Cached metadata is listed at once; otherwise it is loaded after a short delay.
                TryGetMetadata(file);

                #endregion
            }

        }

        /// <summary>
        /// Because the method is async void, it catches its own exceptions; callers cannot await
        /// it. Drive roots are measured at once from drive totals. Other folders first wait 600 ms,
        /// so a quick selection change cancels the lookup, and then read the shell info tip on the
        /// FactorySTA.MyStaFolderSize scheduler.
        /// </summary>
        private async void GetFolderSize(string dirPath)
        {
            try
            {
                // A bare root such as D:\ has length 3 and equals its own root; a longer path such
                // as D:\a skips this branch.
                if (dirPath.Length == 3 && Path.GetPathRoot(dirPath) == dirPath)
                {
                    // Special handling for drive letters like D:\ that take quite some time to calculate
                    var driveInfo = new DriveInfo(dirPath);
                    // Used space is TotalSize minus TotalFreeSpace. For example, 500,000,000,000
                    // minus 200,000,000,000 gives 300,000,000,000, which GetFriendlierMBSize shows
                    // as ~300,000 MB, with group separators per culture.
                    SetFolderSize(driveInfo.TotalSize - driveInfo.TotalFreeSpace);
                    return;
                }

                // Replaces any earlier source, including one that TryGetMetadata created, so only
                // the newest lookup can finish its delay.
                if (_folderSizeTokenSource != null)
                {
                    _folderSizeTokenSource?.Cancel();
                    _folderSizeTokenSource?.Dispose();
                }

                _folderSizeTokenSource = new CancellationTokenSource();
                try
                {
                    // ConfigureAwait(false) lets the rest run off the UI thread; from here on the
                    // UI is changed only through TrySetFolderSize.
                    await Task.Delay(600, _folderSizeTokenSource.Token).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
#pragma warning disable 4014
                // The task is not awaited; its result arrives through TrySetFolderSize. The token
                // only stops the task if it is cancelled before the task starts. A running task
                // completes, and the path check in TrySetFolderSize discards a stale result.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        using (var manager = new ShellBrowser(dirPath))
                        { 
                            var value = manager.GetInfoTip();
                            // The size is parsed from the info tip text. If parsing fails or the
                            // shell call throws, control falls through to the -1 result.
                            if (cHelper.ParseFolderSize(value, out long folderSize))
                            {
                                TrySetFolderSize(folderSize, dirPath);
                                return;
                            }
                        }
                    }
                    catch
                    {
                        ;
                    }
                    TrySetFolderSize(-1, dirPath);
                }
            , _folderSizeTokenSource.Token
            , TaskCreationOptions.None
            , FactorySTA.MyStaFolderSize).ConfigureAwait(false);
#pragma warning restore 4014

            }
            catch (Exception)
            {
                return;
            }


        }
        /// <summary>
        /// Marshals a size to the UI thread and applies it only when FileClone still shows dirPath.
        /// After a selection change or Clear the result is dropped.
        /// </summary>
        private void TrySetFolderSize(long size, string dirPath)
        {
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                if (FileClone?.FullPath == dirPath)
                {
                    SetFolderSize(size);
                }
            }));
        }
        /// <summary>
        /// -1 is the no-value sentinel: both rows show ⦸ with the no-access tooltip. Any other
        /// value is written as approximate MB and MiB, and those tooltips are cleared.
        /// </summary>
        private void SetFolderSize(long size)
        {
            if (size == -1)
            {
                FileSizeMB.Text = "⦸";
                FileSizeMiB.Text = "⦸";
                FileSizeMB.ToolTip = Melratra.Properties.Resources.FolderSizeNoAccess_TT;
                FileSizeMiB.ToolTip = Melratra.Properties.Resources.FolderSizeNoAccess_TT;
            }
            else
            {
                FileSizeMB.ToolTip = null;
                FileSizeMiB.ToolTip = null;
                FileSizeMB.Text = GetFriendlierMBSize(false, size, false);
                FileSizeMiB.Text = GetFriendlierMBSize(false, size, true);
            }

        }

        /// <summary>
        /// Formats a byte count as decimal megabytes (1000²) or as mebibytes (1024²), with fewer
        /// decimals as the count grows. It uses N5 below one kilo unit, N3 below one mega unit, N1
        /// below one giga unit and N0 above. Folder sizes (isFile false) get a ~ prefix, and zero
        /// is always a plain 0.
        /// </summary>
        private string GetFriendlierMBSize(bool isFile, long fileSizeLong, bool useMebibytes)
        {
            if (useMebibytes)
            {
                string label = "\u2009" + Melratra.Properties.Resources.SizeMiB;
                // Example: 1536 bytes is under 1024*1024, so N3 of 1536/1048576 = 0.00146 gives
                // 0.001 MiB.
                double fileSizeMB = fileSizeLong / (1024.0 * 1024);
                string prefix = isFile ? "" : "~";
                if (fileSizeLong == 0) return "0" + label;
                if (fileSizeLong < 1024) return prefix + fileSizeMB.ToString("N5") + label;
                if (fileSizeLong < 1024 * 1024) return prefix + fileSizeMB.ToString("N3") + label;
                // 1024*1024*1024 is 1,073,741,824, which still fits in an int, so this constant
                // does not overflow.
                if (fileSizeLong < 1024 * 1024 * 1024) return prefix + fileSizeMB.ToString("N1") + label;
                return prefix + fileSizeMB.ToString("N0") + label;
            }
            else
            {
                string label = "\u2009" + Melratra.Properties.Resources.SizeMB;
                // Example: 1536 bytes is under 1000*1000, so N3 of 0.001536 gives 0.002 MB; 500
                // bytes takes the N5 branch and gives 0.00050 MB.
                double fileSizeMB = fileSizeLong / (1000.0 * 1000);
                string prefix = isFile ? "" : "~";
                if (fileSizeLong == 0) return "0" + label;
                if (fileSizeLong < 1000) return prefix + fileSizeMB.ToString("N5") + label;
                if (fileSizeLong < 1000 * 1000) return prefix + fileSizeMB.ToString("N3") + label;
                if (fileSizeLong < 1000 * 1000 * 1000) return prefix + fileSizeMB.ToString("N1") + label;
                return prefix + fileSizeMB.ToString("N0") + label;
            }

        }

        /// <summary>
        /// Empties the text fields, clears FileClone so that pending results are ignored, and
        /// cancels pending lookups. Metadata rows are removed separately by ClearMetadata.
        /// </summary>
        public void Clear()
        {
            FileName.Text = "";
            FileType.Text = "";
            Created.Text = "";
            Modified.Text = "";
            FileAge.Text = "";
            FileSize.Text = "";
            FileSizeMB.Text = "";
            FileSizeMiB.Text = "";

            FileClone = null;

            _folderSizeTokenSource?.Cancel();
        }

        private async void AddFileMetadataInDetais(FileFolderDataBase file)
        {
            foreach (var child in DetailsAutoGrid.Children.OfType<FrameworkElement>().Where(child => child.Tag?.ToString() == "m").ToList())
            {
                DetailsAutoGrid.Children.Remove(child);
            }

            if (file.MetadataState == MetadataStates.Full)
            {
                foreach (KeyValuePair<string, FileMetadataElement> entry in file.Meta.metaEntry)
                {
                    var DetailName = new TextBlock();
                    DetailName.Tag = "m";
                    DetailName.Text = entry.Key;
                    DetailsAutoGrid.Children.Add(DetailName);

                    var DetailValue = new TextBlock();
                    DetailValue.Tag = "m";
                    DetailValue.TextWrapping = TextWrapping.Wrap;
                    DetailValue.Text = entry.Value.Text;
                    DetailsAutoGrid.Children.Add(DetailValue);

                }
            }
        }
        /// <summary>
        /// Removes only children tagged "m", which are the metadata rows, and leaves the pane's
        /// fixed rows in place. ToList takes a snapshot because the Children collection cannot
        /// change while it is being enumerated.
        /// </summary>
        private void ClearMetadata()
        {
            foreach (var child in DetailsAutoGrid.Children.OfType<FrameworkElement>().Where(child => child.Tag?.ToString() == "m").ToList())
            {
                DetailsAutoGrid.Children.Remove(child);
            }
        }

        /// <summary>
        /// On the UI thread, adds a label row and a value row for each metadata entry after
        /// checking that FileClone still has file's path. Rows follow the order of metaEntry and
        /// are tagged "m" so ClearMetadata can remove them. Errors go to Telemetry.TrackException
        /// instead of the caller.
        /// </summary>
        private void TryListMetadata(FileFolderDataBase file)
        {
            _ = Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (FileClone?.FullPath == file.FullPath)
                    {
                        if (file.Meta != null)
                        {
                            foreach (KeyValuePair<string, FileMetadataElement> entry in file.Meta.metaEntry)
                            {
                                // An entry is skipped unless it is marked ShowInPreviewPane and
                                // has non-empty text.
                                if (entry.Value.ShowInPreviewPane && !string.IsNullOrEmpty(entry.Value.Text))
                                {

                                    TextBlock DetailName = new TextBlock();
                                    DetailName.Tag = "m";
                                    // The entry's own column name wins; only when it is empty is
                                    // the key mapped to a localized label below.
                                    string description = entry.Value.GetMetadataColumnName(file.FullPath);
                                    if (string.IsNullOrEmpty(description))
                                    {

                                        // Keys are matched exactly and case-sensitively, for
                                        // example "resolution" but "Shutter". An unknown key keeps
                                        // the empty description, so its label row is blank.
                                        switch (entry.Key)
                                        {

                                            case "resolution":
                                                description = Melratra.Properties.Resources.MetadataResolution;
                                                break;

                                            case "color space":
                                                description = Melratra.Properties.Resources.MetadataColorSpace;
                                                break;

                                            case "dpi":
                                                description = Melratra.Properties.Resources.MetadataDPI;
                                                break;

                                            case "focal length":
                                                description = Melratra.Properties.Resources.MetadataFocalLength;
                                                break;

                                            case "Shutter":
                                                description = Melratra.Properties.Resources.MetadataShutter;
                                                break;

                                            case "f":
                                                description = Melratra.Properties.Resources.MetadataAperture;
                                                break;

                                            case "ISO":
                                                description = Melratra.Properties.Resources.MetadataISO;
                                                break;

                                            case "Exposure compensation":
                                                description = Melratra.Properties.Resources.MetadataEV;
                                                break;

                                            case "Date":
                                                description = Melratra.Properties.Resources.MetadataDateTaken;
                                                break;

                                            case "SenderName":
                                                description = Melratra.Properties.Resources.MetadataMsgSenderName;
                                                break;

                                            case "Subject":
                                                description = Melratra.Properties.Resources.MetadataMsgSubject;
                                                break;

                                            case "AttachmentsCount":
                                                description = Melratra.Properties.Resources.MetadataMsgAttachmentsCount;
                                                break;
                                            case "Description":
                                                description = Melratra.Properties.Resources.MetadataDescription;
                                                break;
                                            case "TargetParsingPath":
                                                description = Melratra.Properties.Resources.MetadataLinkTarget;
                                                break;
                                            case "ProductName":
                                                description = Melratra.Properties.Resources.MetadataProductName;
                                                break;
                                            case "Pages":
                                                description = Melratra.Properties.Resources.MetadataPages;
                                                break;
                                            case "Title":
                                                description = Melratra.Properties.Resources.MetadataTitle;
                                                break;
                                            case "Author":
                                                description = Melratra.Properties.Resources.MetadataAuthor;
                                                break;
                                            case "Bookmarks":
                                                description = Melratra.Properties.Resources.MetadataBookmarks;
                                                break;

                                            case "SampleRate":
                                                description = Melratra.Properties.Resources.MetadataSampleRate;
                                                break;
                                            case "SampleSize":
                                                description = Melratra.Properties.Resources.MetadataSampleSize;
                                                break;
                                            case "Channels":
                                                description = Melratra.Properties.Resources.MetadataChannels;
                                                break;
                                            case "Format":
                                                description = Melratra.Properties.Resources.MetadataFormat;
                                                break;
                                            case "Bitrate":
                                                description = Melratra.Properties.Resources.MetadataBitrate;
                                                break;
                                            case "BPM":
                                                description = Melratra.Properties.Resources.MetadataBpm;
                                                break;
                                            case "Number":
                                                description = Melratra.Properties.Resources.MetadataTrack;
                                                break;
                                            case "Framerate":
                                                description = Melratra.Properties.Resources.MetadataFramerate;
                                                break;
                                            case "FourCC":
                                                description = Melratra.Properties.Resources.MetadataFourCC;
                                                break;
                                            case "Compression":
                                                description = Melratra.Properties.Resources.MetadataCompression;
                                                break;

                                            default:
                                                break;
                                        }

                                    }

                                    DetailName.Text = description;
                                    DetailsAutoGrid.Children.Add(DetailName);

                                    TextBlock DetailValue = new TextBlock();
                                    DetailValue.Tag = "m";
                                    DetailValue.TextWrapping = TextWrapping.Wrap;
                                    // Leading non-breaking spaces (U+00A0) are trimmed from the
                                    // value; other leading whitespace stays.
                                    DetailValue.Text = entry.Value.Text.TrimStart('\u00A0');
                                    DetailsAutoGrid.Children.Add(DetailValue);
                                }

                            }



                        }
                    }
                }
                catch (Exception ex)
                {
                    Telemetry.TrackException(ex);
                }
            }));
        }

        /// <summary>
        /// Because the method is async void, every failure is swallowed inside. Cached (Full)
        /// metadata is listed at once. Otherwise the shared token source is replaced, a delay lets
        /// rapid selection cancel the lookup, and then the data is loaded.
        /// </summary>
        private async void TryGetMetadata(FileFolderDataBase file)
        {
            if (file.MetadataState == MetadataStates.Full)
            {
                TryListMetadata(file);
                return;
            }
            try
            {
                // Also cancels a pending folder-size lookup, since both lookups share this source.
                if (_folderSizeTokenSource != null)
                {
                    _folderSizeTokenSource?.Cancel();
                    _folderSizeTokenSource?.Dispose();
                }

                _folderSizeTokenSource = new CancellationTokenSource();
                try
                {
                    await Task.Delay(100, _folderSizeTokenSource.Token).ConfigureAwait(false); //give cursor some time to skip over a lot of files in a folder without triggering this method at every step
                }
                catch (TaskCanceledException)
                {
                    return;
                }
                
                // PDF files are loaded through PdfimumViewer.GetMetadataOnly with the token source
                // and are listed afterwards whatever it returns. The test compares FileType with
                // "pdf" exactly.
                if (file.FileType == "pdf")
                {
                    await PdfimumViewer.GetMetadataOnly(file, _folderSizeTokenSource);
                    TryListMetadata(file);
                    return;
                }

                // Other files go through ExtractMeta(true), and rows are listed only when it
                // returns true.
                bool result = await file.ExtractMeta(true);
                if (result)
                {
                    TryListMetadata(file);
                }

            }
            catch (Exception)
            {
                return;
            }

        }




        /// <summary>
        /// A null new value clears the pane. Otherwise the pane is parsed again only when the path
        /// changes, so assigning another object with the same path keeps the displayed fields and
        /// any lookup in progress.
        /// </summary>
        private static void OnFileToShowDetailsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FileDetailsControl _this = d as FileDetailsControl;

            if (_this == null || _this.FileToShowDetails == null)
            {
                _this.Clear();
            }
            else
            {
                if (!(e.OldValue is FileFolderDataBase oldFile && e.NewValue is FileFolderDataBase newFile && oldFile.FullPath == newFile.FullPath))
                {
                    // ParseFile works on the ShallowCopy result stored in FileClone, so background
                    // results are checked against this object's path rather than the bound one.
                    _this.FileClone = _this.FileToShowDetails.ShallowCopy();
                    _this.ParseFile(_this.FileClone);
                }
            }
        }
    }
}
