/*
 * A WPF control that previews the PDF named by its PdfPath property, one page at a time. Setting
 * PdfPath resolves the path and then either shows the first page through
 * PdfHelper.GetPdfPage0ImageAsync, without keeping the document open, or clears the view. The next
 * and previous buttons and the Left and Right keys call LoadPageAsync, which reopens the document
 * on demand and keeps it in loadedPdf until focus leaves the control. The loadGeneration counter
 * lets Clear and newer loads discard a first-page result that arrives late.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Serilog;
using Windows.Data.Pdf;
using Windows.Storage;
using WindowsRuntimeStreamExtensions = System.IO.WindowsRuntimeStreamExtensions;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for PdfViewer.xaml
    /// </summary>
    public partial class PdfViewer : UserControl
    {
        public static readonly DependencyProperty PdfPathProperty =
            DependencyProperty.Register(nameof(PdfPath), typeof(string), typeof(PdfViewer),
                new PropertyMetadata(null, OnPdfPathChanged));

        public string PdfPath
        {
            get => (string) GetValue(PdfPathProperty);
            set => SetValue(PdfPathProperty, value);
        }

        /// <summary>
        /// Runs on every PdfPath change; a path that fails to resolve is logged and treated as
        /// empty, so the viewer is cleared rather than left showing the previous file.
        /// </summary>
        private static void OnPdfPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var f = (PdfViewer)d;

            var newPath = string.Empty;
            
            try
            {
                if (!string.IsNullOrEmpty(f.PdfPath))
                {
                    newPath = Alphaleonis.Win32.Filesystem.Path.GetFullPath((string) f.PdfPath);
                }
            }
            catch (Exception e2)
            {
                Log.Error(e2, "Error getting path");
            }
            
            if (!string.IsNullOrEmpty(newPath) && cHelperFiles.FileExists(newPath))
            {
                f.LoadFirstPageAndCloseDocument(newPath);
            }
            else
            {
                f.Clear();
            }
        }
        
        /// <summary>
        /// Null means the next page request must reopen the file; the first-page load, Clear and
        /// losing keyboard focus all reset it.
        /// </summary>
        public PdfDocument? loadedPdf;
        private StorageFile? storageFile;
        public uint currentPage = 0;
        /// <summary>
        /// Bumped by Clear and by each first-page load; a load displays its image only if the
        /// counter still matches the value it took, e.g. load 3 starts, then Clear makes the
        /// counter 4, so load 3's image is dropped.
        /// </summary>
        private int loadGeneration;

        public PdfViewer()
        {
            InitializeComponent();
        }

        public void Clear()
        {
            try
            {
                loadGeneration++;
                var coll = PagesContainer.Items;
                coll.Clear();
                currentPage = 0;
                storageFile = null;
                loadedPdf = null;
            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// async void so the property callback can start it without awaiting; errors are swallowed,
        /// and a null image just leaves the current content in place.
        /// </summary>
        public async void LoadFirstPageAndCloseDocument(string path)
        {
            var sw = new Stopwatch();
            sw.Start();
            var generation = ++loadGeneration;

            try
            {
                var imgs = await PdfHelper.GetPdfPage0ImageAsync(path).ConfigureAwait(false);
                if (imgs == null)
                {
                    return;
                }

                // ConfigureAwait(false) above may resume on a pool thread, so the generation check
                // and the UI update are marshalled to the dispatcher.
                Dispatcher.Invoke(() =>
                {
                    if (generation != loadGeneration)
                    {
                        return;
                    }

                    var imgs2 = new System.Windows.Controls.Image();
                    imgs2.Source = imgs;

                    var coll = PagesContainer.Items;
                    coll.Clear();
                    coll.Add((UIElement)imgs2);
                    loadedPdf = null;
                    currentPage = 0;
                    PdfScrollViewer.ScrollToTop();
                });
                
                sw.Stop();
                var ms = sw.ElapsedMilliseconds;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Replaces whatever is in PagesContainer with a single centered image capped at 800
        /// device-independent units wide, so only one page shows at a time.
        /// </summary>
        private void DisplayBitmapAsPageOnDispatcher(BitmapImage bitmap)
        {
            Dispatcher.Invoke(() =>
            {
                var imgs2 = new System.Windows.Controls.Image()
                {
                    Source = bitmap,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 4, 0, 4),
                    MaxWidth = 800,
                };
                var coll = PagesContainer.Items;
                coll.Clear();
                if (imgs2 != null)
                {
                    coll.Add(imgs2);
                }
            });
        }
        
        /// <summary>
        /// Opens the document from PdfPath only when loadedPdf is null, then renders the page if it
        /// lies below PageCount; an out-of-range request leaves currentPage and the display
        /// unchanged.
        /// </summary>
        private async Task LoadPageAsync(uint page)
        {
            if (this.PdfPath == null)
            {
                return;
            }
            
            try
            {
                if (this.loadedPdf == null)
                {
                    if (!cHelperFiles.FileExists(this.PdfPath))
                    {
                        return;
                    }
                
                    var storageFile = await StorageFile.GetFileFromPathAsync(this.PdfPath);
                    this.storageFile = storageFile;
                
                    using (var stream = await this.storageFile.OpenStreamForReadAsync())
                    {
                        var doc = await PdfDocument.LoadFromStreamAsync(WindowsRuntimeStreamExtensions.AsRandomAccessStream(stream));
                        this.loadedPdf = doc;
                        this.storageFile = null;
                    }
                }
                
                // From page 0, currentPage - 1 wraps to uint.MaxValue under unchecked arithmetic
                // and fails this test, so going back from the first page does nothing.
                if (page < this.loadedPdf.PageCount && page >= 0)
                {
                    var bmp = await PdfHelper.GetPageAsync(this.loadedPdf, page).ConfigureAwait(true);
                    this.DisplayBitmapAsPageOnDispatcher(bmp);
                    bmp = null;

                    this.currentPage = page;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "PDF Page Load Async error");
                // Password-protected documents get a dedicated message, detected only by the
                // exception text containing "password".
                if (e.Message.Contains("password"))
                {
                    MyEventAggregator.LogError2(Properties.Resources.MSG_E_PasswordProtectedNoPreview);
                }
                else
                {
                    MyEventAggregator.LogException(e.Message);
                }
            }
        }

        private async void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            await LoadNextPage();
        }

        private async void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            await LoadPreviousPage();
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        protected override async void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Left)
            {
                await LoadPreviousPage();
            }
            else if (e.Key == Key.Right)
            {
                await LoadNextPage();
            }
        }

        internal async Task LoadNextPage()
        {
            try
            {
                // ConfigureAwait(true) keeps the continuation on the UI thread, which ScrollToTop
                // below requires.
                await LoadPageAsync(currentPage + 1).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                
            }

            PdfScrollViewer.ScrollToTop();
        }

        internal async Task LoadPreviousPage()
        {
            try
            {
                await LoadPageAsync(currentPage-1).ConfigureAwait(true);
            }
            catch (Exception e)
            {

            }

            PdfScrollViewer.ScrollToTop();
        }

        private void PdfViewer_OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Dropping the document on focus loss means the next navigation reopens it from
            // PdfPath.
            if (!(bool)e.NewValue)
            {
                this.loadedPdf = null;
            }
        }
    }
}
