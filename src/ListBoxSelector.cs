using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melratra {
	public sealed class ListBoxSelector {

		#region Sub-Classes

		private sealed class SelectionAdorner : Adorner {

			#region Overhead

			public SelectionAdorner(UIElement adornedElement) : base(adornedElement) {
			}

			public Rect SelectionRect { get; set; }

			/// <summary>
			/// Draws only the stored rectangle; a new SelectionRect appears after the next render
			/// pass.
			/// </summary>
			protected override void OnRender(DrawingContext dc) {
				dc.DrawRectangle(Brushes.LightBlue, new Pen(Brushes.Blue, 1), this.SelectionRect);
			}

			/// <summary>
			/// Invalidating both measure and visual makes the adorner redraw when the adorned
			/// element changes.
			/// </summary>
			private void FrameworkElementOnAdorned(object sender, DependencyPropertyChangedEventArgs e) {
				this.InvalidateMeasure();
				this.InvalidateVisual();
			}

			#endregion

		}

		#endregion

	}

}
