// Stands in for the Windows Runtime PDF API (Windows.Data.Pdf.PdfDocument and PdfPage): pages
// rendered as PNG through the served Docnet.Core (see Pdfium.cs).
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using Docnet.Core.Models;
using Stubs.Outside;
using Windows.Storage.Streams;

namespace Windows.Data.Pdf
{
    public sealed class PdfDocument
    {
        private readonly byte[] content;

        private PdfDocument(byte[] content)
        {
            this.content = content;
            PageCount = (uint)Pdfium.GetPageCount(content);
        }

        public uint PageCount { get; }

        /// <summary>
        /// Reads the whole stream. Fails when it is no PDF, or when it needs a password (the
        /// message then says "password").
        /// </summary>
        public static Task<PdfDocument> LoadFromStreamAsync(IRandomAccessStream inputStream)
        {
            return Task.Run(() =>
            {
                using (var copy = new MemoryStream())
                {
                    WindowsRuntimeStreamExtensions.Unwrap(inputStream).CopyTo(copy);
                    return new PdfDocument(copy.ToArray());
                }
            });
        }

        public PdfPage GetPage(uint pageIndex)
        {
            return new PdfPage(content, (int)pageIndex);
        }
    }

    public sealed class PdfPage : IDisposable
    {
        private readonly byte[] content;
        private readonly int index;

        internal PdfPage(byte[] content, int index)
        {
            this.content = content;
            this.index = index;
        }

        /// <summary>
        /// Writes the page as a PNG image at its own size at 96 dpi, on white, with its
        /// annotations.
        /// </summary>
        public Task RenderToStreamAsync(IRandomAccessStream outputStream)
        {
            return Task.Run(() =>
            {
                using (var bitmap = Pdfium.Render(content, index, 96.0 / 72.0, RenderFlags.RenderAnnotations))
                {
                    bitmap.Save(WindowsRuntimeStreamExtensions.Unwrap(outputStream), ImageFormat.Png);
                }
            });
        }

        public void Dispose()
        {
        }
    }
}
