/*
 * Draws drive space text at the bottom-right of its area, either as "free / total GB" or, when
 * that is too wide, as "free GB". Setting DriveFree or DriveSize rebuilds both formatted texts and
 * requests measure, arrange and render. Measuring sizes the control to the short text or hides it.
 * Rendering redraws the one DrawingVisual that the control reports as its visual child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melratra
{
    class DriveSizeRenderer : Canvas
    {
        private VisualCollection _children;
        private DrawingVisual drawingVisual = new DrawingVisual();
        private FormattedText textShort, textFull;
        /// <summary>
        /// Captured once in the constructor and used for every formatted text built later.
        /// </summary>
        private double pixelsPerDip = 1.0;

        public DriveSizeRenderer()
        {
            _children = new VisualCollection(this);
            _children.Add(CreateDrawingVisualAll());
            pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        }

        private DrawingVisual CreateDrawingVisualAll()
        {
            return drawingVisual;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            UpdateAll();
        }

        private void UpdateAll()
        {
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                // A null text makes the lifted comparison false, so nothing is drawn until the
                // texts exist. The extra pixel lets text slightly wider than the control still be
                // drawn.
                if (textFull?.Width <= this.ActualWidth + 1)
                    dc.DrawText(textFull, new Point(this.ActualWidth - textFull.Width, this.ActualHeight - textFull.Height));
                else if (textShort?.Width <= this.ActualWidth + 1)
                    dc.DrawText(textShort, new Point(this.ActualWidth - textShort.Width, this.ActualHeight - textFull.Height));
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Before any text exists the control asks for a minimal 1x1.
            if (textShort == null) return new Size(1, 1);
            if (constraint.Width < textShort.Width)
            {   // too small to fit any text
                // Hidden keeps the control in layout while it reports zero size.
                Visibility = Visibility.Hidden;
                return (new Size(0, 0));
            }
            else
            {   // set to visible
                Visibility = Visibility.Visible;
                return (new Size(textShort.Width, textShort.Height));
            }
        }

        public static readonly DependencyProperty DriveFreeProperty = DependencyProperty.Register("DriveFree", typeof(string), typeof(DriveSizeRenderer),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, UpdateNumbers));

        public static readonly DependencyProperty DriveSizeProperty = DependencyProperty.Register("DriveSize", typeof(string), typeof(DriveSizeRenderer),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, UpdateNumbers));

        public static void UpdateNumbers(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // A null or empty new value leaves the previous texts as they were.
            if (string.IsNullOrEmpty(e.NewValue as string)) return;

            DriveSizeRenderer s = (DriveSizeRenderer)obj;
            s.UpdateNumbers();
        }

        internal void UpdateNumbers()
        {
            if (DriveFree == null || DriveSize == null) return;
            string size = DriveFree;
            string total = DriveSize;
            // A total of "0" or empty builds nothing and keeps any earlier texts.
            if (total == "0" || string.IsNullOrEmpty(total)) return;

            TextBlockGroup groupShort = new TextBlockGroup();
            groupShort.textList.Add(new TextBlockItem(size, 0));
            groupShort.textList.Add(new TextBlockItem(" GB", -1));
            textShort = FileRendererHelper.GetFormattedTextGroup(groupShort, pixelsPerDip);

            TextBlockGroup group = new TextBlockGroup();
            group.textList.Add(new TextBlockItem(size, 0));
            group.textList.Add(new TextBlockItem(" / ", -1));
            group.textList.Add(new TextBlockItem(total, -1));
            group.textList.Add(new TextBlockItem(" GB", -1));
            textFull = FileRendererHelper.GetFormattedTextGroup(group, pixelsPerDip);
        }

        public string DriveFree
        {
            get { return (string)GetValue(DriveFreeProperty); }
            set { SetValue(DriveFreeProperty, value); }
        }

        public string DriveSize
        {
            get { return (string)GetValue(DriveSizeProperty); }
            set { SetValue(DriveSizeProperty, value); }
        }


        /// <summary>
        /// Visual children come only from _children, which holds just the DrawingVisual.
        /// </summary>
        protected override int VisualChildrenCount => _children.Count;

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return _children[index];
        }
    }
}
