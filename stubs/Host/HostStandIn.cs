// Plain stand-in for the host application itself: its map view, which does not draw a map, and its
// control manager. The example start and the tests share them.
namespace WELNEVEL.NAVIS.HostStandIn
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Threading;
    using ThinkGeo.MapSuite.Core;
    using WELNEVEL.Framework.Rawe.Core;
    using WELNEVEL.NAVIS.Commons;

    /// <summary>The map control; the map's rotation is always north up.</summary>
    public class MapControl : DispatcherObject
    {
        public double RotationAngle
        {
            get { return 0; }
        }
    }

    /// <summary>
    /// The map view, in spherical Mercator with a 100 m range ring. The overlay is made on first use,
    /// so the class loads where WPF does not run.
    /// </summary>
    [Export(typeof(IMapView))]
    public class MapView : IMapView
    {
        private readonly MapControl _mapControl = new MapControl();
        private GraphicsOverlay _graphicsOverlay;

        public int MapSRS
        {
            get { return 900913; }
        }

        public int FixedRangeRingRadius
        {
            get { return 100; }
        }

        public DispatcherObject MapControl
        {
            get { return _mapControl; }
        }

        public GraphicsOverlay GraphicsOverlay
        {
            get { return _graphicsOverlay ?? (_graphicsOverlay = new GraphicsOverlay()); }
        }

        public void CenterAt(PointShape center)
        {
            // No map is drawn, so there is nothing to move.
        }

        public void ZoomTo(RectangleShape extent, bool animate)
        {
            // No map is drawn, so there is nothing to zoom.
        }

        public void AddContextMenuItem(object item)
        {
            GraphicsOverlay.OverlayCanvas.ContextMenu.Items.Add(item);
        }

        public void RemoveContextMenuItem(object item)
        {
            GraphicsOverlay.OverlayCanvas.ContextMenu.Items.Remove(item);
        }
    }

    /// <summary>Shows and hides plug-in windows, which are elements of the host's main window.</summary>
    [Export(typeof(IControlManager))]
    public class ControlManager : IControlManager
    {
        public void ChangeWindowVisibility(IPluginWindow window, bool show)
        {
            if (show)
                window.IsWindowVisible = true;
            ((UIElement)window).Visibility = window.IsWindowVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
