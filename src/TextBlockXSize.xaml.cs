/*
 * Draws a byte count as right-aligned text, built by FileRendererHelper from the size, an optional
 * "~" or "over " prefix and an optional trailing text. MeasureOverride builds the FormattedText,
 * caches it and returns its width and height as the desired size. OnRender only draws that cached
 * object, so it depends on a measure pass having run first.
 */
using System.Windows;
using System.Windows.Media;
using ModernWpf;

namespace Melratra
{
	public class TextBlockXSize : FrameworkElement
	{
		public long SizeInBytes
		{
			get { return (long)GetValue(SizeInBytesProperty); }
			set { SetValue(SizeInBytesProperty, value); }
		}
		public string TextAfter
		{
			get { return (string)GetValue(TextAfterProperty); }
			set { SetValue(TextAfterProperty, value); }
		}
		public bool HideIfZero
		{
			get { return (bool)GetValue(HideIfZeroProperty); }
			set { SetValue(HideIfZeroProperty, value); }
		}
		public FFDSizeAccuracy FFDSizeAccuracy
		{
			get { return (FFDSizeAccuracy)GetValue(FFDSizeAccuracyProperty); }
			set { SetValue(FFDSizeAccuracyProperty, value); }
		}

		/// <summary>
		/// SizeInBytes and FFDSizeAccuracy are registered with AffectsMeasure, so changing them
		/// reruns MeasureOverride and rebuilds the text. TextAfter and HideIfZero have plain
		/// PropertyMetadata, so changing only them does not by itself schedule a new measure.
		/// </summary>
		public static readonly DependencyProperty SizeInBytesProperty =
			DependencyProperty.Register("SizeInBytes", typeof(long), typeof(TextBlockXSize), new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty TextAfterProperty =
			DependencyProperty.Register("TextAfter", typeof(string), typeof(TextBlockXSize), new PropertyMetadata(null));
		public static readonly DependencyProperty HideIfZeroProperty =
			DependencyProperty.Register("HideIfZero", typeof(bool), typeof(TextBlockXSize), new PropertyMetadata(false));
		public static readonly DependencyProperty FFDSizeAccuracyProperty =
			DependencyProperty.Register(nameof(FFDSizeAccuracy), typeof(FFDSizeAccuracy), typeof(TextBlockXSize), new FrameworkPropertyMetadata(FFDSizeAccuracy.Accurate, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
		private static void OnSizeAccuracyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Set only by MeasureOverride and read by OnRender. It stays null until the first measure
		/// in which the element is not hidden.
		/// </summary>
		private FormattedText _formattedText;
		protected override Size MeasureOverride(Size constraint)
		{
			base.MeasureOverride(constraint);
			// With HideIfZero set and a zero size, the element takes no space. OnRender repeats
			// the same check, so it does not draw text cached by an earlier nonzero measure.
			if (HideIfZero && SizeInBytes == 0)
			{
				return new Size(0, 0);
			}

			var fileSize = FileRendererHelper.FileSizeConverter(SizeInBytes, FolderSizeState.Set);

			var rp = new RenderParams()
			{
				TextAlign = TextAlignment.Right,
				Width = constraint.Width
			};

			// Estimate adds "~" only for nonzero sizes, while Over adds "over " even at zero. For
			// example, 0 bytes with Over still shows the prefix unless HideIfZero hides the
			// element.
			if (FFDSizeAccuracy == FFDSizeAccuracy.Estimate && SizeInBytes != 0)
			{
				fileSize.textList.Insert(0, new TextBlockItem("~", -1));
			}
			else if (FFDSizeAccuracy == FFDSizeAccuracy.Over)
			{
				fileSize.textList.Insert(0, new TextBlockItem("over ", -1));
			}

			if (TextAfter != null)
			{
				fileSize.textList.Add(new TextBlockItem(TextAfter, -1));
			}

			_formattedText = FileRendererHelper.GetFormattedTextGroup(
				fileSize,
				null,
				rp,
				VisualTreeHelper.GetDpi(this).PixelsPerDip);

			return new Size(_formattedText.Width, _formattedText.Height);
		}

		public TextBlockXSize() : base()
		{
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			if (HideIfZero && SizeInBytes == 0)
			{
				return;
			}

			// When the actual width is below 8 units, nothing is drawn, even though measure
			// reported the full text size.
			if (ActualWidth < 8)
			{
				return;
			}

			if (_formattedText == null)
			{
				return;
			}
			// Drawn from the top-left corner, shifted half a unit upward.
			dc.DrawText(_formattedText, new Point(0, -.5));
		}
	}
}
