// Stand-in for the host application's shared library (WELNEVEL.NAVIS.Commons): only the members the
// plug-in calls. The map view's members keep WPF presentation types out of their signatures, so a
// class implementing it loads under Mono.
namespace WELNEVEL.NAVIS.Commons
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Media;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Threading;
    using System.Xml.Serialization;
    using ThinkGeo.MapSuite.Core;

    public interface IMapView
    {
        int MapSRS { get; }

        /// <summary>Radius of the map's fixed range ring, in metres.</summary>
        int FixedRangeRingRadius { get; }

        /// <summary>The map control; bindings may read its RotationAngle.</summary>
        DispatcherObject MapControl { get; }

        GraphicsOverlay GraphicsOverlay { get; }

        void CenterAt(PointShape center);

        void ZoomTo(RectangleShape extent, bool animate);

        /// <summary>Adds a menu item to the map's context menu.</summary>
        void AddContextMenuItem(object item);

        void RemoveContextMenuItem(object item);
    }

    /// <summary>
    /// The layer drawn over the map; its canvas holds the elements the plug-ins place on the map.
    /// </summary>
    public class GraphicsOverlay
    {
        private readonly Canvas _overlayCanvas = new WELNEVEL.MapSuiteEx.MapCanvas() { ContextMenu = new ContextMenu() };

        public Canvas OverlayCanvas
        {
            get { return _overlayCanvas; }
        }
    }

    public interface IPluginWindow
    {
        bool IsWindowVisible { get; set; }
    }

    /// <summary>Formats a course or bearing in degrees, for example "045°".</summary>
    public class CourseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0:000}°",
                Math.Round(System.Convert.ToDouble(value), MidpointRounding.AwayFromZero) % 360);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Formats a distance in metres, for example "1852 m".</summary>
    public class DistanceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0:0} m", System.Convert.ToDouble(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>Plays a WAV file through the framework's sound player.</summary>
    public class SoundFilePlayer
    {
        public static readonly SoundFilePlayer Instance = new SoundFilePlayer();

        private SoundPlayer _player;

        public void PlayFile(string path)
        {
            Stop();
            if (!string.IsNullOrEmpty(path))
            {
                _player = new SoundPlayer(path);
                _player.Play();
            }
        }

        public void Stop()
        {
            if (_player != null)
                _player.Stop();
        }
    }

    /// <summary>
    /// A plug-in's settings: one instance per type. The host loads the saved values into it and then
    /// raises Updated; it saves them when it closes.
    /// </summary>
    public abstract class APluginProperties<T> where T : APluginProperties<T>, new()
    {
        private static T _instance;

        protected APluginProperties()
        {
            if (_instance == null)
                _instance = (T)this;
        }

        public static T Instance
        {
            get { return _instance ?? new T(); }
        }

        public event EventHandler Updated;

        /// <summary>Reads the saved values, if the file exists, then raises Updated.</summary>
        public void Load(string file)
        {
            if (File.Exists(file))
            {
                object saved;
                using (var stream = File.OpenRead(file))
                    saved = new XmlSerializer(typeof(T)).Deserialize(stream);
                foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
                    property.SetValue(this, property.GetValue(saved));
            }
            var handler = Updated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void Save(string file)
        {
            using (var stream = File.Create(file))
                new XmlSerializer(typeof(T)).Serialize(stream, this);
        }
    }

    public class GeneralProperties : APluginProperties<GeneralProperties>
    {
        /// <summary>Path of the WAV file played on arrival.</summary>
        public string SoundArrivalNotification { get; set; }
    }
}

namespace WELNEVEL.NAVIS.Commons.ValueConverters
{
    public static class SpeedConverter
    {
        public static double KnotsToMs(double knots)
        {
            return knots * 1852.0 / 3600.0;
        }
    }
}
