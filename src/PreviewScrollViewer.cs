/*
 * A ScrollViewer over a Grid that keeps a chosen content point under the same screen spot when the
 * content's extent changes, as during zoom. Callers record an anchor first, either the mouse
 * position via SetLastMousePositionOnTarget or lastCenterPositionOnTarget. They then forward
 * ScrollChanged to OnScrollChanged, which shifts the offsets by how far that anchor moved. A left
 * press inside the viewport captures the mouse for dragging, and a release clears that state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra {
    class PreviewScrollViewer : ScrollViewer{

        public PreviewScrollViewer() {
        }

        /// <summary>
        /// All three points are in content coordinates. OnScrollChanged consumes the mouse anchor
        /// once; the center anchor is never reset here.
        /// </summary>
        public Point? lastCenterPositionOnTarget;
        public Point? lastMousePositionOnTarget;
        public Point? lastDragPoint;

        public void SetLastMousePositionOnTarget() {
            // Content must be a Grid, or the cast throws.
            Grid content = (Grid)Content;
            lastMousePositionOnTarget = Mouse.GetPosition(content);
        }

        public void OnScrollChanged(ScrollChangedEventArgs e, Grid child) {
            // Only extent changes are corrected; ordinary scrolling passes through untouched.
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0) {
                Point? targetBefore = null;
                Point? targetNow = null;

                // The mouse anchor takes precedence, and the center anchor is used only when no
                // mouse anchor is pending.
                if (!lastMousePositionOnTarget.HasValue) {
                    if (lastCenterPositionOnTarget.HasValue) {
                        Point centerOfViewport = new Point(ViewportWidth / 2.0, ViewportHeight / 2.0);
                        Point centerOfTargetNow = this.TranslatePoint(centerOfViewport, child);

                        targetBefore = lastCenterPositionOnTarget;
                        targetNow = centerOfTargetNow;
                    }
                } else {
                    targetBefore = lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(child);
                    lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue) {
                    double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                    double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                    // Converts a shift in content pixels into offset units. With child.Width 500
                    // and an extent of 1000 the multiplier is 2, so a 10-pixel shift moves an
                    // offset of 300 to 280.
                    double multiplicatorX = e.ExtentWidth / child.Width;
                    double multiplicatorY = e.ExtentHeight / child.Height;

                    double newOffsetX = this.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                    double newOffsetY = this.VerticalOffset - dYInTargetPixels * multiplicatorY;

                    // An unset child Width or Height is NaN, which makes the multiplier and both
                    // offsets NaN, so no scroll happens.
                    if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY)) {
                        return;
                    }

                    this.ScrollToHorizontalOffset(newOffsetX);
                    this.ScrollToVerticalOffset(newOffsetY);
                }
            }
        }
		
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnPreviewMouseLeftButtonDown(e);
            Point mousePosition = e.GetPosition(this);
            if (mousePosition.X <= ViewportWidth && mousePosition.Y < ViewportHeight) { //make sure we still can use the scrollbars
                this.Cursor = Cursors.SizeAll;
                lastDragPoint = mousePosition;
                // Capture lets the viewer receive the button-up even when the release happens
                // outside it.
                Mouse.Capture(this);
            }
		}
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            this.Cursor = Cursors.Arrow;
            this.ReleaseMouseCapture();
            lastDragPoint = null;
			base.OnMouseLeftButtonUp(e);
		}
		/// <summary>
		/// The preview handler runs first, so the drag state is cleared even if a child marks the
		/// bubbling event handled.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
			this.Cursor = Cursors.Arrow;
			this.ReleaseMouseCapture();
			lastDragPoint = null;
			base.OnPreviewMouseLeftButtonUp(e);
		}

		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
            base.OnPreviewMouseWheel(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
        }
    }
}
