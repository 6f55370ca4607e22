// Stand-in for the map library (ThinkGeo.MapSuite.Core) that the host draws its map with: only the
// types and members the plug-in calls. It keeps shapes, features and styles; drawing is not rebuilt.
namespace ThinkGeo.MapSuite.Core
{
    using System.Collections.ObjectModel;

    public abstract class BaseShape
    {
    }

    public class PointShape : BaseShape
    {
        public PointShape(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public class RectangleShape : BaseShape
    {
        /// <summary>
        /// The corners are dropped here, unlike ThinkGeo, whose RectangleShape keeps them as
        /// UpperLeftPoint and LowerRightPoint.
        /// </summary>
        public RectangleShape(PointShape upperLeftPoint, PointShape lowerRightPoint)
        {
        }
    }

    public struct Vertex
    {
        /// <summary>
        /// The point is ignored here, unlike ThinkGeo, where the vertex takes its X and Y.
        /// </summary>
        public Vertex(PointShape point)
        {
        }
    }

    public class LineShape : BaseShape
    {
        private readonly Collection<Vertex> _vertices = new Collection<Vertex>();

        public Collection<Vertex> Vertices
        {
            get { return _vertices; }
        }
    }

    public class Feature
    {
        /// <summary>
        /// The shape is dropped here, unlike ThinkGeo, whose Feature keeps its geometry.
        /// </summary>
        public Feature(BaseShape shape)
        {
        }
    }

    /// <summary>Features in order; a key names a feature for the map, which is not drawn here.</summary>
    public class GeoCollection<T> : Collection<T>
    {
        /// <summary>
        /// The key is discarded here, unlike ThinkGeo, whose GeoCollection can then find the item
        /// by that key.
        /// </summary>
        public void Add(string key, T item)
        {
            Add(item);
        }
    }

    public class FeatureSource
    {
        public bool IsInTransaction { get; private set; }

        public void BeginTransaction()
        {
            IsInTransaction = true;
        }

        public void CommitTransaction()
        {
            IsInTransaction = false;
        }
    }

    public class GeoCanvas
    {
    }

    public class SimpleCandidate
    {
    }

    public enum PointSymbolType
    {
        Circle
    }

    public enum ApplyUntilZoomLevel
    {
        Level20 = 20
    }

    /// <summary>A colour as alpha, red, green and blue.</summary>
    public struct GeoColor
    {
        private readonly int _argb;

        private GeoColor(int argb)
        {
            _argb = argb;
        }

        public static GeoColor FromArgb(int alpha, GeoColor color)
        {
            return new GeoColor((alpha << 24) | (color._argb & 0xFFFFFF));
        }

        public static class StandardColors
        {
            public static readonly GeoColor OrangeRed = new GeoColor(unchecked((int)0xFFFF4500));
            public static readonly GeoColor Purple = new GeoColor(unchecked((int)0xFF800080));
        }
    }

    public class GeoSolidBrush
    {
        public GeoSolidBrush(GeoColor color)
        {
        }
    }

    public class GeoPen
    {
        public GeoPen(GeoColor color, float width)
        {
        }
    }

    public abstract class GeoStyle
    {
    }

    public class PointStyle : GeoStyle
    {
        public PointStyle(PointSymbolType symbolType, GeoSolidBrush fillBrush, int symbolSize)
        {
        }
    }

    public class LineStyle : GeoStyle
    {
        public LineStyle(GeoPen pen)
        {
        }
    }

    public class ZoomLevel
    {
        private readonly Collection<GeoStyle> _customStyles = new Collection<GeoStyle>();

        public Collection<GeoStyle> CustomStyles
        {
            get { return _customStyles; }
        }

        public ApplyUntilZoomLevel ApplyUntilZoomLevel { get; set; }
    }

    public class ZoomLevelSet
    {
        private readonly ZoomLevel _zoomLevel01 = new ZoomLevel();

        public ZoomLevel ZoomLevel01
        {
            get { return _zoomLevel01; }
        }
    }

    /// <summary>A layer holding its features in memory; drawing them is left to the host's map.</summary>
    public class InMemoryFeatureLayer
    {
        private readonly GeoCollection<Feature> _internalFeatures = new GeoCollection<Feature>();
        private readonly FeatureSource _featureSource = new FeatureSource();
        private readonly ZoomLevelSet _zoomLevelSet = new ZoomLevelSet();

        public bool IsVisible { get; set; }

        public bool IsOpen { get; private set; }

        public GeoCollection<Feature> InternalFeatures
        {
            get { return _internalFeatures; }
        }

        public FeatureSource FeatureSource
        {
            get { return _featureSource; }
        }

        public ZoomLevelSet ZoomLevelSet
        {
            get { return _zoomLevelSet; }
        }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        protected virtual void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
        }
    }
}
