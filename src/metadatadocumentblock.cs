/*
 * Draws a cMetadataDocument in OnRender as two or three rows of text. An optional title row comes
 * first, then author with the page count right-aligned, then the revision details. The constructor
 * binds MetadataDocument one-way to the DataContext's MetadataDocument property. Because the
 * property is registered with AffectsRender, the element redraws whenever the bound value changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Threading;
using static Melratra.UtilMetadataDocument;
using System.Media;
using System.Windows.Controls.Primitives;
using System.CodeDom;


namespace Melratra
{
    class MetadataDocumentBlock : FrameworkElement
    {
        public MetadataDocumentBlock()
        {
            Binding b = new Binding("MetadataDocument");
            b.Mode = BindingMode.OneWay;
            b.AsyncState = true;
            double default_font_size = Properties.Settings.Default.ItemFontSize * (96.0 / 72.0);
            ((FrameworkElement)this).VerticalAlignment = VerticalAlignment.Top;

            BindingOperations.SetBinding(this, MetadataDocumentProperty, b);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // A null document draws nothing.
            if (this.MetadataDocument == null)
                return;

            double left = 0;
            double right = this.ActualWidth;
            Brush textbrush = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            textbrush.Freeze();

            double default_font_size = Properties.Settings.Default.ItemFontSize;
            double dynamic_units = default_font_size / 10;

            double virtual_item_height = Properties.Settings.Default.ItemFontSize * (96.0 / 72.0);

            // vertical1 is the y of the author row: 0 without a title and one row height with one,
            // e.g. 16 for 12 pt. The details row always sits one row below it.
            double vertical1 = 0;

            FormattedText FText;

            if (!String.IsNullOrWhiteSpace(this.MetadataDocument.Title))
            {
                FormattedText FTitle = new FormattedText(this.MetadataDocument.Title, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);
                drawingContext.DrawText(FTitle, new Point(left, 0));
                vertical1 = virtual_item_height;
            }

            // Author is drawn even when empty, so it always takes its row.
            FText = new FormattedText(this.MetadataDocument.Author, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);
            drawingContext.DrawText(FText, new Point(left, vertical1));

            FormattedText FPages = new FormattedText(this.MetadataDocument.Pages, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

            // Pages is right-aligned at y 0 with a 4-unit margin, so it shares the title row when
            // a title exists and the author row otherwise.
            drawingContext.DrawText(FPages, new Point(right - FPages.Width - 4, 0));

            FormattedText FDetail = new FormattedText(this.MetadataDocument.Details, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

            drawingContext.DrawText(FDetail, new Point(0, vertical1 + virtual_item_height));

            FormattedText FCharacters = new FormattedText(this.MetadataDocument.Characters, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

            // Characters uses a fixed y of one row instead of following vertical1: without a title
            // it shares the details row, and with one it shares the author row.
            drawingContext.DrawText(FCharacters, new Point(right - FCharacters.Width - 4, virtual_item_height));

        }

        public cMetadataDocument MetadataDocument
        {
            get { return (cMetadataDocument)GetValue(MetadataDocumentProperty); }
            set { SetValue(MetadataDocumentProperty, value); }
        }

        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// AffectsRender makes each new document invalidate the visual so that OnRender runs again.
        /// </summary>
        public static readonly DependencyProperty MetadataDocumentProperty =
            DependencyProperty.Register("MetadataDocument", typeof(cMetadataDocument), typeof(MetadataDocumentBlock),
                new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnMyDataChanged)
                ));

    }

}
