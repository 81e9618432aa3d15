/*
 * Two WPF elements draw media metadata straight onto their drawing context in OnRender instead of
 * composing child controls. Each constructor binds the element's own dependency property one-way
 * to a same-named path on the inherited data context. The property is registered with
 * AffectsRender, so every new value invalidates the visual and OnRender redraws it. Text is drawn
 * at the ItemFontSize setting, and text lines are spaced 4/3 of that size apart. Nothing is drawn
 * while the bound value is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Melratra
{
    /// <summary>
    /// Draws audio details on two lines: artist at the left and length at the right on the first
    /// line, album at the left and year just before the length column on the second.
    /// </summary>
    class MetadataMP3Block : FrameworkElement
    {
        public MetadataMP3Block()
        {
            MinHeight = 0;
            MinWidth = 0;
            Binding myBinding2 = new Binding("MetadataMP3");
            myBinding2.Mode = BindingMode.OneWay;
            myBinding2.AsyncState = true;

            // Height reserves two text lines: with ItemFontSize 12 each line is 16 high, so Height
            // is 32.
            double size = Properties.Settings.Default.ItemFontSize * 1.3333333333333333;
            Height = size * 2;
            VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, MetadataMP3Property, myBinding2);
        }
        /// <summary>
        /// AffectsRender makes every change of this value schedule a new OnRender; the default is
        /// null, which renders nothing.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MetadataMP3Property = DependencyProperty.Register(
            "MetadataMP3", typeof(cMetadataMP3),
            typeof(MetadataMP3Block),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnMyDataChanged))
        );

        public cMetadataMP3 MetadataMP3
        {
            get { return (cMetadataMP3)GetValue(MetadataMP3Property); }
            set { SetValue(MetadataMP3Property, value); }
        }
        private static void OnMyDataChanged(DependencyObject obj,
    DependencyPropertyChangedEventArgs args)
        {
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (MetadataMP3 == null)
            {
                return;
            }

            double x = 0;
            // The brush is looked up in application resources on every render, so a replaced
            // TextSecondaryBrush is used from the next redraw on.
            Brush foreg = (Brush)(Application.Current.TryFindResource("TextSecondaryBrush"));
            foreg.Freeze();
            double size = Properties.Settings.Default.ItemFontSize;

            double zoomFact = Properties.Settings.Default.ItemFontSize / 10;

            FormattedText text1 = new FormattedText(MetadataMP3.Artist, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, size, foreg, null, TextFormattingMode.Display);
            drawingContext.DrawText(text1, new System.Windows.Point(x, 0));
            x += text1.Width + 10;

            double aw = ActualWidth;
            FormattedText text5 = new FormattedText(MetadataMP3.Length, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, size, foreg, null, TextFormattingMode.Display);
            // Length is right-aligned with a 4-unit margin: with ActualWidth 300 and a measured
            // text width of 30 it starts at x = 266.
            drawingContext.DrawText(text5, new System.Windows.Point(aw - text5.Width - 4, 0));

            // The second line starts 4/3 of the font size down, which matches the line spacing the
            // constructor reserved.
            double secondl = size * 1.3333333333333333;
            x = 0;
            FormattedText text2 = new FormattedText(MetadataMP3.Album, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, size, foreg, null, TextFormattingMode.Display);
            drawingContext.DrawText(text2, new System.Windows.Point(x, secondl));

            FormattedText text4 = new FormattedText(MetadataMP3.Year, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, size, foreg, null, TextFormattingMode.Display);
            // Year is placed 50 units left of the length text's left edge rather than being
            // measured itself; with the numbers above it starts at x = 216.
            drawingContext.DrawText(text4, new System.Windows.Point((aw - text5.Width - 4) - 50, secondl));
        }
    }

    /// <summary>
    /// Single-line video variant: resolution and frame rate at the left, codec and bitrate at fixed
    /// offsets that grow with the font size, and length right-aligned.
    /// </summary>
    class MetadataVideoBlock : FrameworkElement
    {
        public MetadataVideoBlock()
        {
            MinHeight = 0;
            MinWidth = 0;
            Binding myBinding2 = new Binding("MetadataVideo");
            myBinding2.Mode = BindingMode.OneWay;
            myBinding2.AsyncState = true;


            double size = Properties.Settings.Default.ItemFontSize * 1.3333333333333333;
            // Only one text line is reserved here, for example 16 for ItemFontSize 12.
            Height = size;
            VerticalAlignment = VerticalAlignment.Top;
            BindingOperations.SetBinding(this, MetadataVideoProperty, myBinding2);
        }
        public static readonly System.Windows.DependencyProperty MetadataVideoProperty = DependencyProperty.Register(
            "MetadataVideo", typeof(cMetadataVideo),
            typeof(MetadataVideoBlock),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnMyDataChanged))
        );

        public cMetadataVideo MetadataVideo
        {
            get { return (cMetadataVideo)GetValue(MetadataVideoProperty); }
            set { SetValue(MetadataVideoProperty, value); }
        }
        private static void OnMyDataChanged(DependencyObject obj,
    DependencyPropertyChangedEventArgs args)
        {
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (MetadataVideo == null)
            {
                return;
            }
            double x = 0;
            double xMax = ActualWidth;

            Brush foreg = (Brush)(Application.Current.TryFindResource("TextSecondaryBrush"));
            foreg.Freeze();
            double size = Properties.Settings.Default.ItemFontSize;

            // zoomFact scales the fixed column offsets with the font, so ItemFontSize 12 gives
            // 1.2.
            double zoomFact = Properties.Settings.Default.ItemFontSize / 10;

            FormattedText text1 = new FormattedText(MetadataVideo.Resolution, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, size, foreg, null, TextFormattingMode.Display);



            drawingContext.DrawText(text1, new System.Windows.Point(x, 0));


            FormattedText text6 = new FormattedText(" @" + MetadataVideo.Framerate, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, size, foreg, null, TextFormattingMode.Display);
            // The frame rate starts exactly where the measured resolution text ends, so the two
            // read as one run: the resolution, then " @", then the rate.
            drawingContext.DrawText(text6, new System.Windows.Point(text1.Width, 0));

            // The FourCC column starts at 100 × zoomFact no matter how wide resolution and frame
            // rate were; at zoom 1.2 that is x = 120.
            x += 100 * zoomFact;

            FormattedText text2 = new FormattedText(MetadataVideo.FourCC, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, size, foreg, null, TextFormattingMode.Display);
            drawingContext.DrawText(text2, new System.Windows.Point(x, 0));


            FormattedText text5 = new FormattedText(MetadataVideo.Length, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, size, foreg, null, TextFormattingMode.Display);
            drawingContext.DrawText(text5, new System.Windows.Point(xMax - text5.Width - 4, 0));

            // The bitrate column starts 50 × zoomFact after the FourCC column, so x = 180 at zoom
            // 1.2.
            x += 50 * zoomFact;
            FormattedText text3 = new FormattedText(MetadataVideo.Bitrate, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobal, size, foreg, null, TextFormattingMode.Display);

            // Bitrate is drawn only if its right edge stays more than 10 units left of the length
            // text. With width 300, a length text 30 wide and x = 180, any bitrate wider than 80
            // is left out.
            if (xMax - text5.Width - 10 > (x + text3.Width))
            {
                drawingContext.DrawText(text3, new System.Windows.Point(x, 0));
            }
        }
    }
}
