using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melratra
{
    /// <summary>
    /// One line of the debug window's text rendering benchmark. It draws AddedText, the label of
    /// the text options set on it, with the list's typeface, size and brush, in the way chosen by
    /// RenderTestNumber:
    /// 0 DrawText, 1 the text's geometry, 2 DrawText at a whole-pixel origin, 3 a frozen drawing,
    /// 4 DrawText inside a guideline set, 5 a bitmap of the text.
    /// The transparent background makes a click anywhere on the line hit the line itself.
    /// </summary>
    internal class FileRendererTest : FrameworkElement
    {
        private const double Padding = 4;

        public int RenderTestNumber { get; set; }

        public string AddedText { get; set; } = string.Empty;

        private FormattedText CreateText()
        {
            return new FormattedText(AddedText ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                MainSettings.Instance.TextTypeface, MainSettings.Instance.FontSize, MainSettings.Instance.TextForegroundBrush ?? Brushes.Black,
                null, TextOptions.GetTextFormattingMode(this), VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var text = CreateText();
            return new Size(text.Width + 2 * Padding, text.Height + 2 * Padding);
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

            var text = CreateText();
            var origin = new Point(Padding, Padding);

            switch (RenderTestNumber)
            {
                case 1:
                    dc.DrawGeometry(MainSettings.Instance.TextForegroundBrush ?? Brushes.Black, null, text.BuildGeometry(origin));
                    break;
                case 2:
                    dc.DrawText(text, new Point(Math.Round(origin.X), Math.Round(origin.Y)));
                    break;
                case 3:
                    var drawing = new DrawingGroup();
                    using (var drawingContext = drawing.Open())
                    {
                        drawingContext.DrawText(text, origin);
                    }
                    drawing.Freeze();
                    dc.DrawDrawing(drawing);
                    break;
                case 4:
                    dc.PushGuidelineSet(new GuidelineSet(new[] { origin.X }, new[] { origin.Y }));
                    dc.DrawText(text, origin);
                    dc.Pop();
                    break;
                case 5:
                    double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
                    int width = (int)Math.Ceiling(text.Width * pixelsPerDip);
                    int height = (int)Math.Ceiling(text.Height * pixelsPerDip);
                    if (width == 0 || height == 0)
                        break;
                    var visual = new DrawingVisual();
                    using (var visualContext = visual.RenderOpen())
                    {
                        visualContext.DrawText(text, new Point(0, 0));
                    }
                    var bitmap = new RenderTargetBitmap(width, height, 96 * pixelsPerDip, 96 * pixelsPerDip, PixelFormats.Pbgra32);
                    bitmap.Render(visual);
                    bitmap.Freeze();
                    dc.DrawImage(bitmap, new Rect(origin, new Size(text.Width, text.Height)));
                    break;
                default:
                    dc.DrawText(text, origin);
                    break;
            }
        }
    }
}
