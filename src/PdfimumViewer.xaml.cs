/*
 * Shows a PDF one page at a time in a WPF user control, and offers static helpers that render a
 * first page or read page count, author, title and bookmarks for previews, thumbnails and metadata
 * columns. Setting PdfPath to an empty path or a missing file clears the view. LoadPage opens the
 * file into a PdfDocumentWrapper on first use and keeps it until Clear, Dispose or the loss of
 * keyboard focus within the control. It renders only pages below TotalPages, so TotalPages has to
 * be set before paging works.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;

using System.Windows.Threading;
using System.Windows;
using PdfiumViewer;
using System.Windows.Media;
using Alphaleonis.Win32.Filesystem;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Drawing = System.Drawing;
using FileStream = System.IO.FileStream;
using FileMode = System.IO.FileMode;
using FileAccess = System.IO.FileAccess;
using FileShare = System.IO.FileShare;

namespace Melratra
{
    public partial class PdfimumViewer : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// OnPdfPathChanged runs each time the value changes, including when it is set from a
        /// binding.
        /// </summary>
        public static readonly DependencyProperty PdfPathProperty = DependencyProperty.Register("PdfPath",
            typeof(string),
            typeof(PdfimumViewer),
            new PropertyMetadata(null, new PropertyChangedCallback(OnPdfPathChanged)));

        public PdfimumViewer()
        {
            this.InitializeComponent();
        }

        public string PdfPath
        {
            get
            {
                return (string)GetValue(PdfPathProperty);
            }
            set
            {
                SetValue(PdfPathProperty, value);
            }
        }

        public PdfDocumentWrapper pdfDocumentWrapper { get; private set; }

        private int currentPage;
        /// <summary>
        /// Zero-based page index. The setter raises a change notice for CurrentPagePlusOne, not for
        /// CurrentPage itself.
        /// </summary>
        public int CurrentPage
        {
            get => currentPage;
            set
            {
                currentPage = value;
                OnPropertyChanged(nameof(CurrentPagePlusOne));
            }
        }

        public int CurrentPagePlusOne
        {
            get => currentPage + 1;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private int totalPages;

        public event PropertyChangedEventHandler PropertyChanged;

        public int TotalPages
        {
            get => totalPages;
            set
            {
                totalPages = value;
                this.OnPropertyChanged(nameof(TotalPages));
            }
        }

        /// <summary>
        /// On Clear previous page
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnPdfPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only clears the view; a valid new path does not load a page here. If GetFullPath
            // throws, the error is logged and fullpath stays empty, which also leads to Clear.
            var viewer = (PdfimumViewer)d;
            string fullpath = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(viewer.PdfPath))
                {
                    fullpath = Alphaleonis.Win32.Filesystem.Path.GetFullPath(viewer.PdfPath);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Error getting pdf path " + fullpath);
            }

            if (string.IsNullOrEmpty(fullpath) || !cHelperFiles.FileExists(fullpath))
            {
                viewer.Clear();
            }
        }

        /// <summary>
        /// Opens the file, reports its page count and renders page 0 at the pane width in device
        /// pixels; the height follows the page's aspect ratio, not the pane height. Example: a pane
        /// 400 wide at PixelsPerDip 1.5 renders 600 pixels wide. Any exception gives null,
        /// pageCount 0 and the exception message in error.
        /// </summary>
        internal static ImageSource LoadFirstPage(string path, Size paneSize, DpiScale scale, out int pageCount, out string error)
        {
            try
            {
                path = cHelperFiles.EnsureLongPath(path);

                using (var pdfDoc = PdfDocument.Load(path))
                {
                    pageCount = pdfDoc.PageCount;
                    error = string.Empty;

                    return RenderPageToMemDC(pdfDoc, 0, 
                        (int)(paneSize.Width * scale.PixelsPerDip), 
                        (int)(paneSize.Height * scale.PixelsPerDip),
                        (float)scale.PixelsPerInchX);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                pageCount = 0;
                return null;
            }
        }

        /// <summary>
        /// Clear runs after the new image is created but before it is attached. That drops the
        /// previous page and any open document and resets CurrentPage to 0. Stretch.None shows the
        /// bitmap at its rendered pixel size.
        /// </summary>
        internal void ShowFirstPage(ImageSource src)
        {
            var img = new System.Windows.Controls.Image();
            img.Source = src;

            Clear();

            img.Stretch = Stretch.None;
            this.PagesContainer.Child = img;
            this.PdfScrollViewer.ScrollToTop();
        }

        public void Clear()
        {
            this.PagesContainer.Child = null;
            this.CurrentPage = 0;
            pdfDocumentWrapper?.Dispose();
            pdfDocumentWrapper = null;
        }

        /// <summary>
        /// To be used by App logic
        /// </summary>
        public void Dispose()
        {
            // Tells the runtime that no finalizer needs to run for this object, then releases the
            // open document if there is one.
            GC.SuppressFinalize(this);
            pdfDocumentWrapper?.Dispose();
            pdfDocumentWrapper = null;
        }

        /// <summary>
        /// Scales a page so it fits wholly inside the holder and keeps its aspect ratio. Example:
        /// holder 200×200 and page 612×792 give pdfRatio 0.773, which is below the holder ratio of
        /// 1, so the height is 200 and the width is (int)(200×0.773) = 154. A 792×612 page takes
        /// the other branch and gives 200×154.
        /// </summary>
        static Tuple<int, int> FitWidthAndHeight(double holderW, double holderH, double w1, double h1)
        {
            double holderRatio = holderW / holderH;
            double pdfRatio = w1 / h1;

            if (holderRatio > pdfRatio)
            {
                int height = (int)holderH;
                return new Tuple<int, int>((int)(height * pdfRatio), height); // pdfRatio
            }
            else
            {
                int width = (int)holderW;
                return new Tuple<int, int>(width, (int)(width / pdfRatio)); // pdfRatio;
            }
        }

        /// <summary>
        /// Always uses the full holder width; the height follows the page ratio and can be larger
        /// than holderH, which leaves room for vertical scrolling. Example: holder 800×600 and page
        /// 612×792 give 800×1035.
        /// </summary>
        static Tuple<int, int> FitWidth(double holderW, double holderH, double w1, double h1)
        {
            double holderRatio = holderW / holderH;
            double pdfRatio = w1 / h1;

            return new Tuple<int, int>((int)holderW, (int)(holderW / pdfRatio)); // pdfRatio;
        }

        /// <summary>
        /// Renders one page at fit-width size, using the same dpi for both axes. The conversion to
        /// a WPF BitmapSource happens inside the using block, while the rendered System.Drawing
        /// image still exists.
        /// </summary>
        static BitmapSource RenderPageToMemDC(PdfiumViewer.PdfDocument pdfDoc, int page, int width, int height, float dpi)
        {
            var pdfSize = pdfDoc.PageSizes[page];
            var widthHeight = FitWidth(width, height, pdfSize.Width, pdfSize.Height);
          
            using (var img = pdfDoc.Render(page, widthHeight.Item1, widthHeight.Item2, dpi, dpi, PdfRenderFlags.Annotations | PdfRenderFlags.LcdText | PdfRenderFlags.ForPrinting))
            {
                return BitmapHelper.ToBitmapSource2(img);
            }
        }

        /// <summary>
        /// Gives null on any failure, including an unreadable file.
        /// </summary>
        static ImageSource GetPdfPage0Image(string path, int width, int height, float dpi)
        {
            try
            {
                using (var pdfDoc = PdfDocument.Load(path))
                {
                    return RenderPageToMemDC(pdfDoc, 0, width, height, dpi);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// If no document is open, the file is opened with FileShare.ReadWrite so another process
        /// can keep it open for writing. The wrapper copies the bytes, which lets the FileStream
        /// close right away. A page outside 0 to TotalPages−1 is ignored without any message, and
        /// CurrentPage stays unchanged. The render size is the control's actual size multiplied by
        /// PixelsPerDip.
        /// </summary>
        private void LoadPage(int page)
        {
            if (this.PdfPath == null) return;

            try
            {
                DpiScale dpiScale;
                if (this.pdfDocumentWrapper == null)
                {
                    if (!cHelperFiles.FileExists(this.PdfPath))
                    {
                        return;
                    }
                    using (var fs = new FileStream(this.PdfPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        pdfDocumentWrapper = new PdfDocumentWrapper(fs);
                    }
                }

                dpiScale = VisualTreeHelper.GetDpi(this);

                if (page < TotalPages && page >= 0)
                {
                    var memimg = RenderPageToMemDC(pdfDocumentWrapper.PdfDocument, page,
                        (int)(this.ActualWidth * dpiScale.PixelsPerDip), (int)(this.ActualHeight * dpiScale.PixelsPerDip),
                        (float)dpiScale.DpiScaleX
                    );

                     // Dispatcher.Invoke runs the lambda synchronously on the UI thread, so it
                     // works whether LoadPage runs on that thread or not.
                     DisplayBitmapAsPageOnDispatcher(memimg);

                    memimg = null;
                    this.CurrentPage = page;
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, "PDF Page Load Async error");
                // An error whose message mentions a password is shown as a password-protected file
                // with no preview; any other error message is passed on as an exception.
                if (e.Message.Contains("password"))
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_PasswordProtectedNoPreview, "");
                }
                else
                {
                    MyEventAggregator.LogException(e.Message);
                }
            }
        }

        private void DisplayBitmapAsPageOnDispatcher(ImageSource bitmap)
        {
            this.Dispatcher.Invoke(() =>
            {
                var image = new Image
                {
                    Source = bitmap,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Margin = new Thickness(0, 0, 0, 0),
                    Stretch = Stretch.None
                };

                if (image != null)
                {
                    this.PagesContainer.Child = image;
                }
            });
        }

        /// <summary>
        /// Stops at page 0, so the previous-page request never asks for a negative page.
        /// </summary>
        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentPage <= 0) return;

            Stopwatch sw = new Stopwatch();
            sw.Start();


            LoadPrevPage();

            sw.Stop();
            var ts = sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// There is no upper check here; LoadPage's range test ignores a request past the last
        /// page.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();


            LoadNextPage();

            sw.Stop();
            var ts = sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// Scrolls to the top even when LoadPage changed nothing.
        /// </summary>
        internal void LoadNextPage()
        {
            LoadPage(this.CurrentPage + 1);
            PdfScrollViewer.ScrollToTop();
        }

        internal void LoadPrevPage()
        {
            LoadPage(this.CurrentPage - 1);
            PdfScrollViewer.ScrollToTop();
        }

        /// <summary>
        /// When focus leaves the control, the document is released to free the memory copy. The
        /// next LoadPage reopens the file at PdfPath, and CurrentPage keeps its value.
        /// </summary>
        private void UserControl_OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                pdfDocumentWrapper?.Dispose();
                pdfDocumentWrapper = null;
            }
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        #region Metadata and Thumbnails
        
        /// <summary>
        /// Returns metadata with only a Pages entry: the page count followed by a hair space and a
        /// page glyph, right-aligned in half a column width. Any failure gives null, including a
        /// file with no pages, where PageSizes[0] throws.
        /// </summary>
        internal static FileMetadata GetPdfMeta(string path)
        {
            try
            {
                path = cHelperFiles.EnsureLongPath(path);

                using (var pdfDoc = PdfDocument.Load(path))
                {
                    var pdfSize = pdfDoc.PageSizes[0];

                    FileMetadata fileMetadata = new FileMetadata();

                    fileMetadata.Add("Pages",
                        new FileMetadataElement
                        {
                            Text = pdfDoc.PageCount.ToString() + "\u200A🗋",
                            MinWidth = MainSettings.MetadataColumnWidth * 0.5,
                            TextAlign = TextAlignment.Right
                        }
                    );

                    return fileMetadata;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Renders page 0 to fit inside a size×size square at 96 dpi, adds Pages and Details
        /// entries to meta and returns the bitmap. On failure it returns null, but any entries
        /// already added stay in meta. Details holds the author, the title when it is longer than
        /// one character, and up to seven bullet lines of bookmark titles. Example: author A, title
        /// T and ten bookmarks give "A", "T" and seven bullet lines.
        /// </summary>
        internal static BitmapSource GetPdfThumbAndMeta(FileMetadata meta, string path, int size)
        {
            try
            {
                path = cHelperFiles.EnsureLongPath(path);

                using (var pdfDoc = PdfDocument.Load(path))
                {
                    var pdfSize = pdfDoc.PageSizes[0];
                    var widthHeight = FitWidthAndHeight(size, size, pdfSize.Width, pdfSize.Height);

                    using (var page = pdfDoc.Render(0, widthHeight.Item1, widthHeight.Item2, 96f
                        , 96f, PdfRenderFlags.Annotations | PdfRenderFlags.LcdText | PdfRenderFlags.ForPrinting))
                    {
                        meta.Add("Pages",
                            new FileMetadataElement
                            {
                                Text = pdfDoc.PageCount.ToString() + "\u200A🗋",
                                MinWidth = MainSettings.MetadataColumnWidth * 1d,
                                TextAlign = TextAlignment.Left
                            }
                        );

                        string colValue = string.Empty;

                        var info = pdfDoc.GetInformation();
                        if (info != null)
                        {
                            string prefinfo = info.Author;
                            if (!string.IsNullOrEmpty(info.Author))
                            {
                                prefinfo += System.Environment.NewLine;
                            }

                            // A title of a single character is left out.
                            if (info.Title.Length > 1)
                            {
                                prefinfo += info.Title + System.Environment.NewLine;
                            }

                            if (!string.IsNullOrEmpty(prefinfo))
                            {
                                colValue = prefinfo;
                            }
                        }

                        var bookmarks = pdfDoc.Bookmarks;
                        if (bookmarks != null && bookmarks.Count > 0)
                        {
                            //bookmarks
                            var sb = new StringBuilder();
                            // Only the first seven bookmarks in the list are shown.
                            for (int i = 0; i < Math.Min(bookmarks.Count,7); i++)
                            {
                                sb.AppendLine("• " + bookmarks[i].Title);
                            }

                            colValue += sb.ToString();
                        }

                        meta.Add("Details",
                            new FileMetadataElement
                            {
                                Text = colValue,
                                MinWidth = MainSettings.MetadataColumnWidth * 2d,
                                TextAlign = TextAlignment.Left
                            }
                        );


                        return BitmapHelper.ToBitmapSource2(page);
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Runs on the FactorySTA.MyStaThumb scheduler with the token from cts. If the token is
        /// already cancelled, the work never starts and the await throws. file.Meta is replaced
        /// first, so after a failure it stays empty and MetadataState is not set to Full. Author,
        /// Title and Bookmarks become separate entries here instead of one Details entry.
        /// </summary>
        internal static async Task GetMetadataOnly(FileFolderDataBase file, System.Threading.CancellationTokenSource cts)
        {
            await Task.Factory.StartNew(() =>
            {
                try
                {

                    file.Meta = new FileMetadata();
                    var fileMetadata = file.Meta;

                    var path = cHelperFiles.EnsureLongPath(file.FullPath);

                    using (var pdfDoc = PdfDocument.Load(path))
                    {
                        fileMetadata.Add("Pages",
                            new FileMetadataElement
                            {
                                Text = pdfDoc.PageCount.ToString() + "\u200A🗋",
                                MinWidth = MainSettings.MetadataColumnWidth * 1d,
                                TextAlign = TextAlignment.Left
                            }
                        );

                        var info = pdfDoc.GetInformation();
                        if (info != null)
                        {
                            if (info.Author != null && info.Author.Length > 0)
                            {
                                fileMetadata.Add("Author",
                                new FileMetadataElement
                                {
                                    Text = info.Author,
                                    MinWidth = MainSettings.MetadataColumnWidth * 2d,
                                    TextAlign = TextAlignment.Left
                                });
                            }

                            if (info.Title.Length > 1)
                            {
                                fileMetadata.Add("Title",
                                new FileMetadataElement
                                {
                                    Text = info.Title,
                                    MinWidth = MainSettings.MetadataColumnWidth * 2d,
                                    TextAlign = TextAlignment.Left
                                });
                            }
                        }

                        //bookmarks
                        var bookmarks = pdfDoc.Bookmarks;
                        if (bookmarks != null && bookmarks.Count > 0)
                        {
                            var sb = new StringBuilder();
                            for (int i = 0; i < Math.Min(bookmarks.Count, 7); i++)
                            {
                                sb.AppendLine("• " + bookmarks[i].Title);
                            }


                            fileMetadata.Add("Bookmarks",
                                new FileMetadataElement
                                {
                                    Text = sb.ToString(),                                
                                    MinWidth = MainSettings.MetadataColumnWidth * 2d,
                                    TextAlign = TextAlignment.Left,
                                    Multiline = false
                                }
                            );
                        }

                        // Set only after every entry has been added, so Full means the page count
                        // and all available details are present.
                        file.MetadataState = MetadataStates.Full;
                    }
                   
                }
                catch { }

            }, cts.Token, TaskCreationOptions.None, FactorySTA.MyStaThumb).ConfigureAwait(false);
        }
        #endregion

    }
}
