/*
 * Keeps an open PdfiumViewer document together with an in-memory copy of the bytes it was loaded
 * from, so the document does not depend on the caller's stream staying open. Dispose releases
 * both. Refresh builds a fresh document from the stored copy.
 */
using Alphaleonis.Win32.Filesystem;
using Newtonsoft.Json;
using PdfiumViewer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using MwlResources = Melratra.Properties.Resources;
using System.Drawing;
using RectangleF = System.Drawing.RectangleF;
using Point = System.Windows.Point;

namespace Melratra
{
    public class PdfDocumentWrapper : IDisposable
    {
        
        public PdfDocumentWrapper(Stream stream)
        {
            // The source stream must report its Length, which sets the initial capacity. Copying
            // starts at the source stream's current position.
            this.PdfStream = new MemoryStream((int)stream.Length);
            stream.CopyTo(this.PdfStream);
            this.PdfDocument = PdfiumViewer.PdfDocument.Load(this.PdfStream);
        }

        public PdfiumViewer.PdfDocument PdfDocument { get; private set; }
        public MemoryStream PdfStream { get; private set; }

        public void Dispose()
        {
            this.PdfDocument.Dispose();
            this.PdfDocument = null;
            this.PdfStream.Dispose();
            this.PdfStream = null;
        }

        public void Refresh()
        {
            // Rewinds the copy and builds a new wrapper from it, so the new document reads from
            // its own second MemoryStream. The old document is disposed only after the properties
            // point at the new one.
            var doc = this.PdfDocument;
            this.PdfStream.Position = 0;
            var freshWrapper = new PdfDocumentWrapper(this.PdfStream);
            this.PdfDocument = freshWrapper.PdfDocument;
            this.PdfStream = freshWrapper.PdfStream;
            doc.Dispose();
        }
    }
}
