// Stand-in for the host's map extensions (WELNEVEL.MapSuiteEx): the overlay canvas's attached
// position properties and the map line are kept as plain values, since the map is not drawn here;
// the projections do the real spherical-Mercator maths.
namespace WELNEVEL.MapSuiteEx
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using ThinkGeo.MapSuite.Core;

    public enum PositionOrigin
    {
        TopCenter,
        Center
    }

    /// <summary>A point whose coordinates are given in the SRS that the caller names.</summary>
    public class TPointShape : PointShape
    {
        public TPointShape(PointShape point, int srs) : base(point.X, point.Y)
        {
        }
    }

    /// <summary>The canvas over the map; each child says where on the map it stands.</summary>
    public class MapCanvas : Canvas
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.RegisterAttached("Position", typeof(TPointShape), typeof(MapCanvas));

        public static readonly DependencyProperty PositionOriginProperty =
            DependencyProperty.RegisterAttached("PositionOrigin", typeof(PositionOrigin), typeof(MapCanvas));
    }

    /// <summary>A line between two map positions given in its SRS.</summary>
    public class MapLine : Shape
    {
        public MapLine(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
        }

        public int SRS { get; set; }
        public double X1 { get; set; }
        public double Y1 { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }

        protected override Geometry DefiningGeometry
        {
            get { return new LineGeometry(new Point(X1, Y1), new Point(X2, Y2)); }
        }
    }
}

namespace WELNEVEL.MapSuiteEx.ProjectionExtensions
{
    using System;
    using ThinkGeo.MapSuite.Core;

    /// <summary>
    /// Projects points between geographic degrees (EPSG 4326) and spherical Mercator metres
    /// (900913, the same as 3857).
    /// </summary>
    public static class PointShapeProjection
    {
        private const double HalfCircumference = 20037508.342789244;

        public static PointShape Project(this PointShape point, int fromSrs, int toSrs)
        {
            var projected = new PointShape(point.X, point.Y);
            projected.ProjectMe(fromSrs, toSrs);
            return projected;
        }

        public static void ProjectMe(this PointShape point, int fromSrs, int toSrs)
        {
            if (fromSrs == toSrs)
                return;
            if (fromSrs == 4326 && IsMercator(toSrs))
            {
                point.X = point.X * HalfCircumference / 180.0;
                point.Y = Math.Log(Math.Tan((90.0 + point.Y) * Math.PI / 360.0)) * HalfCircumference / Math.PI;
            }
            else if (IsMercator(fromSrs) && toSrs == 4326)
            {
                point.X = point.X * 180.0 / HalfCircumference;
                point.Y = Math.Atan(Math.Exp(point.Y * Math.PI / HalfCircumference)) * 360.0 / Math.PI - 90.0;
            }
            else if (!IsMercator(fromSrs) || !IsMercator(toSrs))
            {
                throw new NotSupportedException("Projection from " + fromSrs + " to " + toSrs);
            }
        }

        private static bool IsMercator(int srs)
        {
            return srs == 900913 || srs == 3857;
        }
    }
}
