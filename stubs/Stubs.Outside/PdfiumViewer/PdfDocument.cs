// Stands in for PdfiumViewer's PdfDocument, PdfRenderFlags, PdfInformation and PdfBookmark: a PDF
// held in memory whose pages are counted, sized and rendered through the served Docnet.Core (see
// Pdfium.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Docnet.Core.Models;
using Stubs.Outside;

namespace PdfiumViewer
{
    [Flags]
    public enum PdfRenderFlags
    {
        Annotations = 1,
        LcdText = 2,
        ForPrinting = 4
    }

    public class PdfInformation
    {
        public string Author { get; internal set; }

        public string Title { get; internal set; }
    }

    public class PdfBookmark
    {
        public string Title { get; internal set; }
    }

    public class PdfDocument : IDisposable
    {
        private readonly byte[] content;
        private IList<SizeF> pageSizes;

        private PdfDocument(byte[] content)
        {
            this.content = content;
            PageCount = Pdfium.GetPageCount(content);
        }

        /// <summary>
        /// Throws when the file is no PDF, or when it needs a password (the message then says
        /// "password").
        /// </summary>
        public static PdfDocument Load(string path)
        {
            return new PdfDocument(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Reads the whole stream from its start, wherever its position is.
        /// </summary>
        public static PdfDocument Load(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new PdfDocument(copy.ToArray());
            }
        }

        public int PageCount { get; }

        /// <summary>
        /// Each page's width and height in points (1/72 inch).
        /// </summary>
        public IList<SizeF> PageSizes
        {
            get
            {
                if (pageSizes == null)
                {
                    pageSizes = Pdfium.GetPageSizes(content);
                }
                return pageSizes;
            }
        }

        /// <summary>
        /// The top-level bookmarks, in order.
        /// </summary>
        public IList<PdfBookmark> Bookmarks
        {
            get
            {
                return Pdfium.GetBookmarkTitles(content).Select(title => new PdfBookmark { Title = title }).ToList();
            }
        }

        /// <summary>
        /// Author and Title are empty when the document does not name them.
        /// </summary>
        public PdfInformation GetInformation()
        {
            return new PdfInformation
            {
                Author = Pdfium.GetMetaText(content, "Author"),
                Title = Pdfium.GetMetaText(content, "Title")
            };
        }

        /// <summary>
        /// Renders the page on white, scaled to fit within width x height pixels; the bitmap
        /// carries dpiX and dpiY as its resolution.
        /// </summary>
        public Bitmap Render(int page, int width, int height, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            var size = PageSizes[page];
            double scale = Math.Min(width / size.Width, height / size.Height);

            var renderFlags = default(RenderFlags);
            if (flags.HasFlag(PdfRenderFlags.Annotations))
            {
                renderFlags |= RenderFlags.RenderAnnotations;
            }
            if (flags.HasFlag(PdfRenderFlags.LcdText))
            {
                renderFlags |= RenderFlags.OptimizeTextForLcd;
            }
            if (flags.HasFlag(PdfRenderFlags.ForPrinting))
            {
                renderFlags |= RenderFlags.RenderForPrinting;
            }

            var bitmap = Pdfium.Render(content, page, scale, renderFlags);
            bitmap.SetResolution(dpiX, dpiY);
            return bitmap;
        }

        /// <summary>
        /// Holds no native handle: each call opens the document for its own time only.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
