using System.Windows;
using System.Windows.Media;

namespace Melratra
{
    /// <summary>
    /// A light image element for the file renderer's thumbnails: it draws Source into its own
    /// box, stretched by Stretch and placed vertically by AlignmentY, and does no more.
    /// </summary>
    public class ImageLite : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(ImageLite),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(ImageLite),
                new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AlignmentYProperty =
            DependencyProperty.Register("AlignmentY", typeof(AlignmentY), typeof(ImageLite),
                new FrameworkPropertyMetadata(AlignmentY.Center, FrameworkPropertyMetadataOptions.AffectsRender));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public AlignmentY AlignmentY
        {
            get { return (AlignmentY)GetValue(AlignmentYProperty); }
            set { SetValue(AlignmentYProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            var source = Source;
            if (source == null || RenderSize.Width <= 0 || RenderSize.Height <= 0)
            {
                return;
            }

            // The brush does the stretching and the alignment inside the box; horizontally the
            // picture is centred.
            var brush = new ImageBrush(source)
            {
                Stretch = Stretch,
                AlignmentX = AlignmentX.Center,
                AlignmentY = AlignmentY
            };
            dc.DrawRectangle(brush, null, new Rect(RenderSize));
        }
    }
}
