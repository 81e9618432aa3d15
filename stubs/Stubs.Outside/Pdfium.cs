// Shared by the PdfiumViewer and Windows.Data.Pdf stand-ins. Pages are counted and rendered by the
// served Docnet.Core; page sizes, the document information and the bookmarks are read straight
// from the PDFium library that Docnet.Core ships, which it does not expose.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;

namespace Stubs.Outside
{
    internal static class Pdfium
    {
        /// <summary>
        /// PDFium is not thread-safe: every call into it, through Docnet.Core or directly, holds
        /// this lock.
        /// </summary>
        private static readonly object PdfiumLock = new object();

        /// <summary>
        /// Throws when the bytes are no PDF, or when it needs a password (the message then says
        /// "password").
        /// </summary>
        internal static int GetPageCount(byte[] content)
        {
            lock (PdfiumLock)
            {
                using (var reader = DocLib.Instance.GetDocReader(content, new PageDimensions(1.0)))
                {
                    return reader.GetPageCount();
                }
            }
        }

        /// <summary>
        /// Renders the page at the given scale (pixels per point) on white. The bitmap is 32-bit
        /// ARGB.
        /// </summary>
        internal static Bitmap Render(byte[] content, int page, double scale, RenderFlags flags)
        {
            int width;
            int height;
            byte[] pixels;

            lock (PdfiumLock)
            {
                using (var reader = DocLib.Instance.GetDocReader(content, new PageDimensions(scale)))
                using (var pageReader = reader.GetPageReader(page))
                {
                    width = pageReader.GetPageWidth();
                    height = pageReader.GetPageHeight();
                    pixels = pageReader.GetImage(new NaiveTransparencyRemover(255, 255, 255), flags);
                }
            }

            // Docnet.Core gives B-G-R-A bytes, row after row, which is the memory layout of
            // Format32bppArgb.
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int row = 0; row < height; row++)
                {
                    Marshal.Copy(pixels, row * width * 4, data.Scan0 + row * data.Stride, width * 4);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            return bitmap;
        }

        /// <summary>
        /// Width and height of each page in points (1/72 inch).
        /// </summary>
        internal static List<SizeF> GetPageSizes(byte[] content)
        {
            return Read(content, document =>
            {
                var sizes = new List<SizeF>();
                int count = FPDF_GetPageCount(document);
                for (int i = 0; i < count; i++)
                {
                    FPDF_GetPageSizeByIndex(document, i, out double width, out double height);
                    sizes.Add(new SizeF((float)width, (float)height));
                }
                return sizes;
            });
        }

        /// <summary>
        /// A text of the document information dictionary, such as "Title" or "Author"; empty when
        /// it has none.
        /// </summary>
        internal static string GetMetaText(byte[] content, string tag)
        {
            return Read(content, document => ReadText((buffer, length) => FPDF_GetMetaText(document, tag, buffer, length)));
        }

        /// <summary>
        /// The titles of the top-level bookmarks, in order.
        /// </summary>
        internal static List<string> GetBookmarkTitles(byte[] content)
        {
            return Read(content, document =>
            {
                var titles = new List<string>();
                var seen = new HashSet<IntPtr>();
                // A damaged outline can link back to an earlier bookmark; the walk stops there.
                for (IntPtr bookmark = FPDFBookmark_GetFirstChild(document, IntPtr.Zero);
                    bookmark != IntPtr.Zero && seen.Add(bookmark);
                    bookmark = FPDFBookmark_GetNextSibling(document, bookmark))
                {
                    titles.Add(ReadText((buffer, length) => FPDFBookmark_GetTitle(bookmark, buffer, length)));
                }
                return titles;
            });
        }

        /// <summary>
        /// Opens the document with PDFium for the time of the read. PDFium reads the bytes in
        /// place, so they stay pinned until it is closed.
        /// </summary>
        private static T Read<T>(byte[] content, Func<IntPtr, T> read)
        {
            lock (PdfiumLock)
            {
                // Docnet.Core initialises PDFium when its instance is first made.
                _ = DocLib.Instance;
                var pin = GCHandle.Alloc(content, GCHandleType.Pinned);
                try
                {
                    IntPtr document = FPDF_LoadMemDocument(pin.AddrOfPinnedObject(), content.Length, null);
                    if (document == IntPtr.Zero)
                    {
                        throw new InvalidOperationException("unable to open the document");
                    }

                    try
                    {
                        return read(document);
                    }
                    finally
                    {
                        FPDF_CloseDocument(document);
                    }
                }
                finally
                {
                    pin.Free();
                }
            }
        }

        /// <summary>
        /// PDFium's text getters return the UTF-16LE byte length with the closing zero, and fill
        /// the buffer only when it is long enough.
        /// </summary>
        private static string ReadText(Func<byte[], uint, uint> getText)
        {
            uint length = getText(null, 0);
            if (length <= 2)
            {
                return string.Empty;
            }

            var buffer = new byte[length];
            getText(buffer, length);
            return Encoding.Unicode.GetString(buffer, 0, (int)length - 2);
        }

        [DllImport("pdfium", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, [MarshalAs(UnmanagedType.LPStr)] string password);

        [DllImport("pdfium", CallingConvention = CallingConvention.Cdecl)]
        private static extern void FPDF_CloseDocument(IntPtr document);

        [DllImport("pdfium", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FPDF_GetPageCount(IntPtr document);

        [DllImport("pdfium", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FPDF_GetPageSizeByIndex(IntPtr document, int pageIndex, out double width, out double height);

        [DllImport("pdfium", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint FPDF_GetMetaText(IntPtr document, [MarshalAs(UnmanagedType.LPStr)] string tag, byte[] buffer, uint length);

        [DllImport("pdfium", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FPDFBookmark_GetFirstChild(IntPtr document, IntPtr bookmark);

        [DllImport("pdfium", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FPDFBookmark_GetNextSibling(IntPtr document, IntPtr bookmark);

        [DllImport("pdfium", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint FPDFBookmark_GetTitle(IntPtr bookmark, byte[] buffer, uint length);
    }
}
