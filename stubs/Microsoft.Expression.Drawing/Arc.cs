// Stand-in for the Blend SDK's Microsoft.Expression.Shapes.Arc (Microsoft.Expression.Drawing is not served here):
// a Shape that strokes the part of its ellipse between StartAngle and EndAngle
// (degrees, 0 at the top, clockwise).
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    /// <summary>
    /// Only strokes a thin arc along the ellipse; the Blend SDK's Arc also has ArcThickness and
    /// ArcThicknessUnit for drawing a filled band, and this stub does not define them.
    /// </summary>
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
            nameof(StartAngle), typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register(
            nameof(EndAngle), typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(90.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double rx = Math.Max(0, (RenderSize.Width - StrokeThickness) / 2);
                double ry = Math.Max(0, (RenderSize.Height - StrokeThickness) / 2);
                Point center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
                double sweep = Math.Min(359.99, Math.Abs(EndAngle - StartAngle));
                double end = EndAngle >= StartAngle ? StartAngle + sweep : StartAngle - sweep;

                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(PointAt(center, rx, ry, StartAngle), false, false);
                    context.ArcTo(PointAt(center, rx, ry, end), new Size(rx, ry), 0, sweep > 180,
                        EndAngle >= StartAngle ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        private static Point PointAt(Point center, double rx, double ry, double angle)
        {
            double radians = angle * Math.PI / 180;
            return new Point(center.X + rx * Math.Sin(radians), center.Y - ry * Math.Cos(radians));
        }
    }
}
