using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Melratra
{
    // This simple UI element is a wedge of a circle (a WPF Ellipse
    // with filled in area instead of a stroke and a chunk missing.)
    // It exposes one property: the amount of the circle to fill in;
    // the opposite amount is omitted from geometry.
    public class CircularProgress : Shape
    {
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // Dependency property to raise changed events
        // when the proportion to show changes.
        public static readonly DependencyProperty ValueProperty;

        // FrameworkPropertyMetadata to be used with alterations to ValueProperty.
        static FrameworkPropertyMetadata valueMetadata;

        // Static constructor to wire up the method for property metadata.
        static CircularProgress()
        {
            // AffectsRender makes a change to Value redraw the shape, which rebuilds
            // DefiningGeometry.
            valueMetadata = new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender, null, new CoerceValueCallback(CoerceValue));
            ValueProperty = DependencyProperty.Register
            (
                "Value",
                typeof(double),
                typeof(CircularProgress),
                valueMetadata
            );
        }


        // Method for coercing the Value to acceptability.
        static object CoerceValue(DependencyObject depObj, object baseVal)
        {
            // Value is clamped to 0..99.999. At 100 the arc's end point would equal its start
            // point, and WPF draws nothing for an arc with identical end points. Negative values
            // would sweep the wrong way.
            double coercedValue = (double)baseVal;
            coercedValue = Math.Min(coercedValue, 99.999);
            coercedValue = Math.Max(coercedValue, 0);
            return coercedValue;
        }

        // When invoked, give the class a geometry that will draw
        // its new visual representation.
        protected override Geometry DefiningGeometry
        {
            get
            {
                // The getter resets StrokeThickness to 3 on every call, so a thickness set from
                // outside does not last.
                StrokeThickness = 3;
                // Generate path's data dynamically from the underlying
                // ellipse with the proportion omission.
                double startAngle = 90.0;
                // Angles are in degrees, measured counter-clockwise from the right, and 90 is the
                // top. Value 25 gives an end angle of 0, at the right edge. Value 60 gives -126, a
                // sweep of 216 degrees.
                double endAngle = 90.0 - (Value / 100) * 360.0;

                // Removing the stroke width keeps the half-stroke on each side inside the render
                // bounds. Width 100 with stroke 3 gives a radius of 48.5.
                double actualWidth = Math.Max(0.0, RenderSize.Width - StrokeThickness);
                double actualHeight = Math.Max(0.0, RenderSize.Height - StrokeThickness);
                double xStart = (actualWidth / 2d) * Math.Cos(startAngle * Math.PI / 180.0);
                double yStart = (actualHeight / 2d) * Math.Sin(startAngle * Math.PI / 180.0);
                double xEnd = (actualWidth / 2d) * Math.Cos(endAngle * Math.PI / 180.0);
                double yEnd = (actualHeight / 2d) * Math.Sin(endAngle * Math.PI / 180.0);

                // Create a StreamGeometry for use in specifying the shape.
                StreamGeometry shapeGeometry = new StreamGeometry();
                // Y is subtracted from the centre because screen Y grows downward while the angles
                // assume Y grows upward.
                using (StreamGeometryContext ctx = shapeGeometry.Open())
                {
                    // Begin the geometry path context.
                    ctx.BeginFigure
                    (
                        startPoint: new Point(RenderSize.Width / 2d + xStart, RenderSize.Height / 2d - yStart),
                        isFilled: true,
                        isClosed: false
                    );
                    // Add the arc to the context.
                    ctx.ArcTo
                    (
                        point: new Point(RenderSize.Width / 2d + xEnd, RenderSize.Height / 2d - yEnd),
                        size: new Size(actualWidth / 2d, actualHeight / 2d),
                        rotationAngle: 0.0,
                        isLargeArc: (startAngle - endAngle) > 180.0,
                        sweepDirection: SweepDirection.Clockwise,
                        isStroked: true,
                        isSmoothJoin: false
                    );
                }

                // The figure is not closed and has no line to the centre. The fill therefore
                // covers the area between the arc and the straight chord joining its ends, and the
                // stroke follows only the arc.
                return shapeGeometry;
            }
        }
    }
}
