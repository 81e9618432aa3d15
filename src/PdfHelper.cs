/*
 * Renders PDF pages to frozen WPF bitmaps using the Windows.Data.Pdf API. GetPageAsync takes a
 * page from an open document and passes it to PageToBitmapAsync, which renders the page to an
 * in-memory stream and decodes it. GetPdfPage0ImageAsync opens a file by path, renders only page
 * 0, and lets one call through at a time using the shared semaphore.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Windows.Data.Pdf;
using Windows.Storage;
using Windows.Storage.Streams;
using WindowsRuntimeStreamExtensions = System.IO.WindowsRuntimeStreamExtensions;

namespace Melratra
{
    public static class PdfHelper
    {
        /// <summary>
        /// A single slot, so concurrent GetPdfPage0ImageAsync calls wait their turn; the finally
        /// block releases it even when loading fails.
        /// </summary>
        private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        public static async Task<BitmapImage> GetPageAsync(PdfDocument pdfDoc, uint pageNo)
        {
            using (var page = pdfDoc.GetPage(pageNo))
            {
                return await PageToBitmapAsync(page).ConfigureAwait(false);
            }
        }
        
        public static async Task<BitmapImage> PageToBitmapAsync(PdfPage page)
        {
            using (var stream = new InMemoryRandomAccessStream())
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad makes EndInit read the whole stream at once, so the bitmap stays valid
                // after the using block disposes the stream; Freeze then lets other threads use
                // it.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.CreateOptions = BitmapCreateOptions.None;
                await page.RenderToStreamAsync(stream);
                bitmapImage.StreamSource = stream.AsStreamForRead();
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }
        
        public static async Task<BitmapSource?> GetPdfPage0ImageAsync(string path)
        {
            BitmapSource? res = null;

            await semaphoreSlim.WaitAsync().ConfigureAwait(true);

            StorageFile file = null;

            try
            {
                file = await StorageFile.GetFileFromPathAsync(path);

                using (var stream = await file.OpenStreamForReadAsync())
                {
                    PdfDocument doc = await PdfDocument.LoadFromStreamAsync( WindowsRuntimeStreamExtensions.AsRandomAccessStream(stream));
                    var bi = await GetPageAsync(doc, 0).ConfigureAwait(false);
                    bi.Freeze();
                    doc = null;
                    
                    res = bi;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or an unreadable PDF, yields null instead of
                // an exception.
                res = null;
            }
            finally
            {
                file = null;
                semaphoreSlim.Release();
            }

            return res;
        }
    }
}
