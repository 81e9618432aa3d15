/*
 * Draws a cMetadataImage as up to three rows of text directly in OnRender, without child controls.
 * The constructor binds MetadataImage one-way, and AffectsRender on the dependency property
 * redraws on each new value. Row one holds resolution, color space, DPI and, right-aligned, the
 * date and time taken. Row two holds focal length, aperture, shutter and ISO, and row three only
 * marks that GPS data exists. Offsets scale with the ItemFontSize setting, and the element sets
 * its own Height when it draws two or three rows.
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
using static Melratra.UtilMetadata;
using System.Media;
using System.Windows.Controls.Primitives;
using System.CodeDom;


namespace Melratra
{
    class MetadataBlock : FrameworkElement
    {
        public MetadataBlock()
        {
            MinHeight = 0;
            MinWidth = 0;

            // A path-only binding resolves against the DataContext, so it only yields a value when
            // the DataContext has a MetadataImage property.
            Binding b = new Binding("MetadataImage");
            b.Mode = BindingMode.OneWay;
            b.AsyncState = true;

            BindingOperations.SetBinding(this, MetadataImageProperty, b);

            ((FrameworkElement)this).VerticalAlignment = VerticalAlignment.Top;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Null or invalid records draw nothing, which leaves the element blank.
            if (this.MetadataImage == null)
                return;

            if (!MetadataImage.isValid)
                return;

            double left = 0;
            double right = this.ActualWidth;
            Brush textbrush = (Brush)Application.Current.TryFindResource("TextSecondaryBrush");
            textbrush.Freeze();

            double default_font_size = Properties.Settings.Default.ItemFontSize;
            // Column steps are multiples of dynamic_units: a font size of 12 gives 1.2, so color
            // space starts at 120 and DPI at 180.
            double dynamic_units = default_font_size/10;

            FormattedText FDPI = new FormattedText(MetadataImage.resolution, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

            drawingContext.DrawText(FDPI, new Point(left, 0));
            left += 100 * dynamic_units;

            FormattedText FDepth = new FormattedText(MetadataImage.colorSpace, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

            drawingContext.DrawText(FDepth, new Point(left, 0));
            left += 50 * dynamic_units;


            FormattedText FDepthDPI = new FormattedText(MetadataImage.DPI, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);
            // DPI is drawn only if it ends before the right edge.
            if (left + FDepthDPI.Width < right)
                drawingContext.DrawText(FDepthDPI, new Point(left, 0));


            // Row height in device-independent pixels, treating ItemFontSize as points: 12 pt
            // gives 12 × 96/72 = 16.
            double virtual_item_height = Properties.Settings.Default.ItemFontSize * (96.0 / 72.0);

            // Row two is needed when focal length, aperture or shutter has text. Otherwise the
            // method returns here, so the row-one date and time are not drawn either and Height is
            // left unchanged.
            if (!String.IsNullOrWhiteSpace(MetadataImage.mm) || !String.IsNullOrWhiteSpace(MetadataImage.F) || !String.IsNullOrWhiteSpace(MetadataImage.Shutter))
                this.Height = virtual_item_height*2;
 

            else
                return;

            // Row two restarts at the left edge; with 1.2 units its columns fall at 0, 60, 120 and
            // 180.
            left = 0;

            FormattedText FF = new FormattedText(MetadataImage.mm, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

            drawingContext.DrawText(FF, new Point(left, virtual_item_height));
            left += 50 * dynamic_units;

            FormattedText FTime = new FormattedText(MetadataImage.F, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

            drawingContext.DrawText(FTime, new Point(left, virtual_item_height));
            left += 50 * dynamic_units;

            FormattedText FDList = new FormattedText(MetadataImage.Shutter, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

            drawingContext.DrawText(FDList, new Point(left, virtual_item_height));
            left += 50 * dynamic_units;


            FormattedText FISO = new FormattedText(MetadataImage.ISO, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);
            if (left + FISO.Width < right)
                drawingContext.DrawText(FISO, new Point(left, virtual_item_height));


            // Grows the element to three rows; only a label is drawn, not the coordinates.
            if (MetadataImage.GPSInfo != null && MetadataImage.GPSInfo.IsValid)
            {

                this.Height = virtual_item_height * 3;

                FormattedText FDGPS = new FormattedText("GPS DATA", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

                drawingContext.DrawText(FDGPS, new Point(0, virtual_item_height * 2));

            }



            // The application resources must hold these keys as doubles, otherwise the unboxing
            // cast throws.
            var FileDateWidth = (double)System.Windows.Application.Current.Resources["FileDateWidth"];
            var FileTimeWidth = (double)System.Windows.Application.Current.Resources["FileTimeWidth"];
            var FileSizeWidth = (double)System.Windows.Application.Current.Resources["FileSizeWidth"];


            FormattedText FDDate = new FormattedText(MetadataImage.DateTaken.ToString("d"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

            // d is where the date starts so that the date, the time and size columns and 7 units
            // of padding end at the right edge: width 400, date 60, time 50 and size 70 give 213.
            double d = right - FDDate.Width - FileTimeWidth - FileSizeWidth - 7;

            // left is now past the row-two ISO column, so the date and time are drawn only while
            // that position plus the DPI text width and 4 stays left of d.
            if (left + FDepthDPI.Width  + 4  < d)
            {
                drawingContext.DrawText(FDDate, new Point(d, 0));

                FormattedText FDTime = new FormattedText(MetadataImage.DateTaken.ToString("t"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, default_font_size, textbrush, null, TextFormattingMode.Display);

                // The time is right-aligned to end where the size column begins.
                drawingContext.DrawText(FDTime, new Point(right - FDTime.Width - FileSizeWidth, 0));
            }

        }

        private void CreateFields()
        {
        }

        public cMetadataImage MetadataImage
        {
            get { return (cMetadataImage)GetValue(MetadataImageProperty); }
            set { SetValue(MetadataImageProperty, value); }
        }

        private static void OnMyDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public static readonly DependencyProperty MetadataImageProperty =
            DependencyProperty.Register("MetadataImage", typeof(cMetadataImage), typeof(MetadataBlock),
                new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnMyDataChanged)
                ));

    }

}
