/*
 * Dims the area of an adorned element while leaving chosen regions uncovered. The constructor
 * stores the slot controls and optional rectangles. OnRender fills a window-sized rectangle with
 * the OverlayBrush resource, and WindowRect supplies that area in the adorned element's
 * coordinates. GetLayoutClip then limits what shows to the element's bounds, with a hole cut for
 * each slot control and each rectangle.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using System.Collections;

namespace Melratra
{
	public class AdornerPopup : Adorner
	{
		public IEnumerable<UIElement> SlotControls { get; private set; }
		public IEnumerable<Rect> SlotControlsByRect { get; private set; }

		public AdornerPopup(UIElement adornedElement, IEnumerable<UIElement> slotControls, IEnumerable<Rect> slotControlsByRect = null)
			: base(adornedElement)
		{
			SlotControls = slotControls;
			SlotControlsByRect = slotControlsByRect;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			Brush overlayBrush = (Brush)FindResource("OverlayBrush");
			drawingContext.DrawRectangle(overlayBrush, null, WindowRect());

			Rect rect = new Rect(10, 40, 300, 300);
			
			base.OnRender(drawingContext);
		}

		protected override Geometry GetLayoutClip(Size layoutSlotSize)
		{
			Point zero = new Point();
			FrameworkElement adornedElement = (FrameworkElement)AdornedElement;

			Geometry clipGeometry = new RectangleGeometry(
					new Rect(0, 0, adornedElement.ActualWidth, adornedElement.ActualHeight));

			// Each slot control's corners are mapped into the adorned element's space, and the
			// rectangle between them is excluded so the overlay stays off that control.
			// SlotControls must be a non-null sequence whose items are all FrameworkElements, or
			// this loop throws.
			foreach (FrameworkElement ctrl in SlotControls)
			{
				Point topLeft = ctrl.TranslatePoint(zero, adornedElement);
				Point bottomRight = ctrl.TranslatePoint(new Point(ctrl.ActualWidth,
					ctrl.ActualHeight), adornedElement);

				RectangleGeometry rectGeometry = new RectangleGeometry(new Rect(topLeft, bottomRight - topLeft));

				clipGeometry = Geometry.Combine(clipGeometry, rectGeometry, GeometryCombineMode.Exclude, null);
			}

			if (SlotControlsByRect != null)
			{
				// These rectangles are used as given, so they must already be in the adorned
				// element's coordinates.
				foreach (Rect r in SlotControlsByRect)
				{
					RectangleGeometry rectGeometry = new RectangleGeometry(r);
					clipGeometry = Geometry.Combine(clipGeometry, rectGeometry, GeometryCombineMode.Exclude, null);
				}
			}
			GeometryGroup group = new GeometryGroup();
			group.Children.Add(new RectangleGeometry(WindowRect()));
			group.Children.Add(new RectangleGeometry(new Rect(layoutSlotSize)));
 
			return clipGeometry;
		}

		private Rect WindowRect()
		{
			if (AdornedElement == null) throw new ArgumentException("cannot adorn a null control");

			var window = Window.GetWindow(this) as Window;
			if (window == null) throw new ArgumentException("can't get main window");

			var transformation = AdornedElement.TransformToAncestor(window);
			if (transformation == null || transformation.Inverse == null) throw new ArgumentException("no transform to window");

			// The inverted transform maps the window's origin into the adorned element's space.
			// For an element at (100, 50) in an 800 by 600 window with no scaling, the result runs
			// from (-100, -50) to (700, 550).
			var topLeft = transformation.Inverse.Transform(new Point(0, 0));
			var bottomRight = topLeft;
			bottomRight.Offset(window.ActualWidth, window.ActualHeight);

			return new Rect(topLeft, bottomRight);
		}

	}
}
