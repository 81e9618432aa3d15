using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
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

		#region Enabled

		/// <summary>
		/// Set on a ListBox, turns rubber-band selection on or off for it: pressing the left button
		/// on the list's empty space and dragging draws a rectangle, and the items it touches are
		/// selected. With Ctrl held at the press the earlier selection stays and the rectangle adds
		/// to it.
		/// </summary>
		public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
			"Enabled", typeof(bool), typeof(ListBoxSelector), new UIPropertyMetadata(false, OnEnabledChanged));

		/// <summary>
		/// The selector serving a list, kept on the list itself.
		/// </summary>
		private static readonly DependencyProperty SelectorProperty = DependencyProperty.RegisterAttached(
			"Selector", typeof(ListBoxSelector), typeof(ListBoxSelector), new PropertyMetadata(null));

		private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (!(d is ListBox listBox)) {
				return;
			}

			var selector = (ListBoxSelector)listBox.GetValue(SelectorProperty);
			if ((bool)e.NewValue) {
				if (selector == null) {
					listBox.SetValue(SelectorProperty, new ListBoxSelector(listBox));
				}
			} else if (selector != null) {
				selector.Detach();
				listBox.ClearValue(SelectorProperty);
			}
		}

		#endregion

		#region Selection

		private readonly ListBox listBox;
		private SelectionAdorner adorner;
		private Point start;
		private bool pressed;
		private bool selecting;
		private HashSet<object> selectedAtStart;

		private ListBoxSelector(ListBox listBox) {
			this.listBox = listBox;
			listBox.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
			listBox.PreviewMouseMove += OnPreviewMouseMove;
			listBox.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
			listBox.LostMouseCapture += OnLostMouseCapture;
		}

		private void Detach() {
			listBox.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
			listBox.PreviewMouseMove -= OnPreviewMouseMove;
			listBox.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
			listBox.LostMouseCapture -= OnLostMouseCapture;
			EndSelection();
		}

		/// <summary>
		/// Only a press on the empty space of the list (the ScrollViewer itself, not an item or a
		/// scroll bar) can start a rectangle; a list that selects one item at a time never does.
		/// </summary>
		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			if (!(e.OriginalSource is ScrollViewer) || listBox.SelectionMode == SelectionMode.Single) {
				return;
			}

			start = e.GetPosition(listBox);
			pressed = true;
			selectedAtStart = (Keyboard.Modifiers & ModifierKeys.Control) != 0
				? new HashSet<object>(listBox.SelectedItems.Cast<object>())
				: new HashSet<object>();
		}

		/// <summary>
		/// The rectangle appears once the pointer has moved the system drag distance from the
		/// press; from then on the list holds the mouse until the button is released.
		/// </summary>
		private void OnPreviewMouseMove(object sender, MouseEventArgs e) {
			if (!pressed) {
				return;
			}
			if (e.LeftButton != MouseButtonState.Pressed) {
				EndSelection();
				return;
			}

			var position = e.GetPosition(listBox);
			if (!selecting) {
				if (Math.Abs(position.X - start.X) < SystemParameters.MinimumHorizontalDragDistance
					&& Math.Abs(position.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance) {
					return;
				}

				var layer = AdornerLayer.GetAdornerLayer(listBox);
				if (layer == null) {
					pressed = false;
					return;
				}
				adorner = new SelectionAdorner(listBox);
				adorner.IsHitTestVisible = false;
				adorner.Opacity = 0.4;
				layer.Add(adorner);
				selecting = true;
				listBox.CaptureMouse();
			}

			var rect = new Rect(start, position);
			rect.Intersect(new Rect(listBox.RenderSize));
			adorner.SelectionRect = rect;
			adorner.InvalidateVisual();
			SelectItemsIn(rect);
			e.Handled = true;
		}

		private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			EndSelection();
		}

		/// <summary>
		/// Capture lost by the list itself (not by an element inside it) ends the rectangle.
		/// </summary>
		private void OnLostMouseCapture(object sender, MouseEventArgs e) {
			if (selecting && e.OriginalSource == listBox) {
				EndSelection();
			}
		}

		private void EndSelection() {
			bool wasSelecting = selecting;
			pressed = false;
			selecting = false;
			selectedAtStart = null;

			if (adorner != null) {
				AdornerLayer.GetAdornerLayer(listBox)?.Remove(adorner);
				adorner = null;
			}
			if (wasSelecting && listBox.IsMouseCaptured) {
				listBox.ReleaseMouseCapture();
			}
		}

		/// <summary>
		/// Looks at the item containers the list has realized: those the rectangle touches are
		/// selected, the others keep only the selection they had at the press.
		/// </summary>
		private void SelectItemsIn(Rect rect) {
			var host = FindItemsHost(listBox);
			if (host == null) {
				return;
			}

			foreach (UIElement child in host.Children) {
				if (!(child is ListBoxItem container) || !container.IsVisible) {
					continue;
				}

				var bounds = container.TransformToAncestor(listBox).TransformBounds(new Rect(container.RenderSize));
				var item = listBox.ItemContainerGenerator.ItemFromContainer(container);
				bool select = bounds.IntersectsWith(rect) || selectedAtStart.Contains(item);
				if (container.IsSelected != select) {
					container.IsSelected = select;
				}
			}
		}

		private static Panel FindItemsHost(DependencyObject parent) {
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
				var child = VisualTreeHelper.GetChild(parent, i);
				if (child is Panel panel && panel.IsItemsHost) {
					return panel;
				}
				var found = FindItemsHost(child);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		#endregion

	}

}
