/*
 * Draws the navigation model onto the map's overlay canvas. The current route is drawn as waypoint
 * markers joined by leg lines, each with a context menu, or in MOB mode as a single goal marker. A
 * needle marks the current waypoint, and a highlighter flashes chosen points. Initialize must run
 * before Load, Clear and the highlight and needle methods, because those use the needle and
 * highlighter it creates. Model positions are in SRS 4326 and are projected to the map's SRS for
 * centering and zooming. When the model reports a new CurrentWaypoint, the needle moves to it.
 */
namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    using NLog;

    using ThinkGeo.MapSuite.Core;

    using WELNEVEL.MapSuiteEx;
    using WELNEVEL.MapSuiteEx.ProjectionExtensions;
    using WELNEVEL.NAVIS.Commons;
    using WELNEVEL.SystemEx.Localization;

    using CourseConverter = WELNEVEL.NAVIS.Commons.CourseConverter;
    using DistanceConverter = WELNEVEL.NAVIS.Commons.DistanceConverter;

    /// <summary>
    /// Exported as a composition part. After _model and _mapView are imported, OnImportsSatisfied
    /// hooks the model's change events.
    /// </summary>
    [Export]
    public class MapVisualizer : System.ComponentModel.Composition.IPartImportsSatisfiedNotification
    {

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private Needle _needle;
        private Highlighter _highlighter;

        private ICommand _navigateToCommand;
        private ICommand _reverseRouteCommand;

        [Import]
        private NavigationManagerModel _model;

        [Import]
        private IMapView _mapView;

        /// <summary>
        /// Subscribes to the model so later CurrentWaypoint changes move the needle. A failure is
        /// logged and rethrown, so composition still sees the error.
        /// </summary>
        public void OnImportsSatisfied()
        {
            try
            {
                _model.PropertyChanged += ModelPropertyChanged;
            }
            catch (Exception ex)
            {
                logger.ErrorException(null, ex);
                throw;
            }

        }

        /// <summary>
        /// Read only when a leg line is built, so changing it afterwards does not affect menus
        /// already on the map.
        /// </summary>
        public ICommand ReverseRouteCommand
        {
            get => _reverseRouteCommand;
            set => _reverseRouteCommand = value;
        }

        /// <summary>
        /// Read when markers and lines are built, so existing context menus keep the command that
        /// was set at that time.
        /// </summary>
        public ICommand NavigateToCommand
        {
            get => _navigateToCommand;
            set => _navigateToCommand = value;
        }

        /// <summary>
        /// One converter instance, shared by every needle rotation binding.
        /// </summary>
        private static LabelRotationConverter _labelRotationConverter = new LabelRotationConverter();
        /// <summary>
        /// Creates the needle and highlighter, hidden, and adds them to the overlay canvas once. It
        /// does nothing when no map view was imported.
        /// </summary>
        public void Initialize()
        {
            if (_mapView == null)
                return;

            _needle = new Needle()
            {
                Visibility = Visibility.Hidden,
            };
            // TopCenter puts the needle's top middle on the waypoint position, while the
            // highlighter is centered on its point.
            _needle.SetValue(MapCanvas.PositionOriginProperty, PositionOrigin.TopCenter);
            _needle.DataContext = _model;
            _mapView.GraphicsOverlay.OverlayCanvas.Children.Add(_needle);
            _highlighter = new Highlighter()
            {
                Visibility = Visibility.Hidden
            };
            _highlighter.SetValue(MapCanvas.PositionOriginProperty, PositionOrigin.Center);
            _highlighter.DataContext = _model;
            _mapView.GraphicsOverlay.OverlayCanvas.Children.Add(_highlighter);


        }

        /// <summary>
        /// Clears first so repeated loads do not stack markers. MOB mode draws only the current
        /// waypoint, and other modes draw the whole route.
        /// </summary>
        public void Load()
        {
            Clear();

            if (_model.IsMob)
                LoadGoal();
            else
                LoadRoute();

        }

        /// <summary>
        /// Removes only the markers and lines recorded in _visualElements. The needle and
        /// highlighter stay on the canvas and are only hidden.
        /// </summary>
        public void Clear()
        {
            _visualElements.ForEach(e => _mapView.GraphicsOverlay.OverlayCanvas.Children.Remove(e));

            _visualElements.Clear();

            _needle.Visibility = Visibility.Hidden;
            _highlighter.Visibility = Visibility.Hidden;
        }

        public void CenterAtCurrentWaypoint()
        {
            // Projects the current waypoint from SRS 4326 to the map's SRS. CurrentWaypoint must
            // not be null here.
            _mapView.CenterAt(_model.CurrentWaypoint.Position.Project(4326, _mapView.MapSRS));

        }

        internal void CenterAtPoint(PointShape pnt)
        {
            _mapView.CenterAt(pnt.Project(4326, _mapView.MapSRS));

        }

        /// <summary>
        /// Tags the point with SRS 4326 for the map canvas, makes the highlighter visible there,
        /// and flashes it.
        /// </summary>
        internal void HighligthPoint(PointShape pnt)
        {
            var wpnt = new TPointShape(pnt, 4326);
            _highlighter.SetValue(MapCanvas.PositionProperty, wpnt);
            _highlighter.Visibility = Visibility.Visible;
            _highlighter.Flash();
        }


        /// <summary>
        /// Builds the route's bounding box from the smallest and largest waypoint X and Y. The
        /// first corner takes the top Y and the second the bottom Y. For example, points (10,50)
        /// and (12,54) give corners (10,54) and (12,50). An empty route makes Min throw
        /// InvalidOperationException.
        /// </summary>
        internal void ZoomToRoute()
        {
            double minX = _model.Route.Min(w => w.Position.X);
            double minY = _model.Route.Min(w => w.Position.Y);
            double maxX = _model.Route.Max(w => w.Position.X);
            double maxY = _model.Route.Max(w => w.Position.Y);

            var min = new PointShape(minX, maxY);
            var max = new PointShape(maxX, minY);
            var rect = new RectangleShape(min.Project(4326, _mapView.MapSRS), max.Project(4326, _mapView.MapSRS));

            _mapView.ZoomTo(rect, true);

        }

        /// <summary>
        /// Does nothing without a current waypoint. Each call moves the needle, shows it and
        /// rebinds its rotation.
        /// </summary>
        private void ShowGoalWaypoint()
        {
            if (_model.CurrentWaypoint != null)
            {
                var needlepos = new TPointShape(_model.CurrentWaypoint.Position, 4326);
                _needle.SetValue(MapCanvas.PositionProperty, needlepos);
                _needle.Visibility = Visibility.Visible;
                // The rotation is bound to the map's RotationAngle through the negating converter,
                // so the needle turns opposite to the map. A map angle of 30 gives a needle angle
                // of -30.
                _needle.SetBinding(Needle.RotateAngleProperty, new System.Windows.Data.Binding("MapControl.RotationAngle") { Source = _mapView, Converter = _labelRotationConverter });

            }

        }

        /// <summary>
        /// Each waypoint gets a marker and each consecutive pair gets a leg line, so n waypoints
        /// give n markers and n-1 lines. The needle is then placed.
        /// </summary>
        private void LoadRoute()
        {
            NavigationWaypoint prev = null;

            foreach (var wpt in _model.Route)
            {
                AddWptElement(wpt);

                // The first waypoint has no predecessor, so no line is drawn for it.
                if (prev == null)
                {
                    prev = wpt;
                }
                else
                {
                    AddConnectLineElement(prev, wpt);
                    prev = wpt;
                }
            }
            ShowGoalWaypoint();
        }

        /// <summary>
        /// MOB mode shows only the goal marker and needle, with no legs.
        /// </summary>
        private void LoadGoal()
        {
            AddWptElement(_model.CurrentWaypoint);
            ShowGoalWaypoint();
        }

        /// <summary>
        /// Reacts only to CurrentWaypoint changes that carry a position. Other property changes are
        /// ignored.
        /// </summary>
        private void ModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_model.CurrentWaypoint != null && _model.CurrentWaypoint.Position != null &&
                string.Equals(e.PropertyName, "CurrentWaypoint"))
            {
                ShowGoalWaypoint();
            }

        }

        /// <summary>
        /// Records every marker and line added by Load, so Clear can remove exactly those elements.
        /// </summary>
        private List<FrameworkElement> _visualElements = new List<FrameworkElement>();

        private FrameworkElement AddConnectLineElement(NavigationWaypoint wptFrom, NavigationWaypoint wptTo)
        {
            var panel = _mapView.GraphicsOverlay.OverlayCanvas;

            // The line starts at zero coordinates. Its SRS is set to 4326 and its ends are then
            // given as longitude for X and latitude for Y.
            var line = new MapLine(0, 0, 0, 0)
            {
                Stroke = Brushes.OrangeRed,
                StrokeThickness = 4,
                Opacity = 0.75
            };
            // A negative Z index keeps the leg lines beneath the waypoint markers, which use the
            // default Z index of 0.
            Panel.SetZIndex(line, -1);
            line.SRS = 4326;
            line.X1 = wptFrom.Coord.Longitude;
            line.Y1 = wptFrom.Coord.Latitude;
            line.X2 = wptTo.Coord.Longitude;
            line.Y2 = wptTo.Coord.Latitude;

            line.Effect = new System.Windows.Media.Effects.DropShadowEffect()
            {
                BlurRadius = 10,
                ShadowDepth = 6,
                Opacity = 0.7
            };

            var courseConverter = new CourseConverter();
            var distConverter = new DistanceConverter();

            // The course and distance shown for a leg are read from the destination waypoint's
            // Bearing and Distance.
            line.ToolTip = $"{wptFrom.Name} -> {wptTo.Name}\n{courseConverter.Convert(wptTo.Bearing, null, null, null)} {distConverter.Convert(wptTo.Distance, null, null, null)}";


            line.Visibility = Visibility.Visible;
            line.Cursor = System.Windows.Input.Cursors.Hand;
            line.ContextMenu = new ContextMenu();
            // Navigating from a leg targets its destination waypoint.
            var nav2cmd = new MenuItem
            {
                Header = TH.Localise("H_NavigateTo"),
                ToolTip = TH.Localise("TT_NavigateToLeg"),
                Command = NavigateToCommand,
                CommandParameter = wptTo
            };
            line.ContextMenu.Items.Add(nav2cmd);

            // Reverse acts on the whole route, so it takes no parameter.
            var reverseCmd = new MenuItem
            {
                Header = TH.Localise("L_REVERSE"),
                ToolTip = TH.Localise("TT_REVERSE"),
                Command = ReverseRouteCommand,
            };
            line.ContextMenu.Items.Add(reverseCmd);

            panel.Children.Add(line);
            _visualElements.Add(line);
            return line;
        }

        /// <summary>
        /// Places a marker centered on the waypoint, with the waypoint as its data context, a name
        /// tooltip and a navigate-to menu item.
        /// </summary>
        private FrameworkElement AddWptElement(NavigationWaypoint wpt)
        {
            var element = new NavWpt();
            element.SetValue(MapCanvas.PositionOriginProperty, PositionOrigin.Center);
            element.DataContext = wpt;
            var position = new TPointShape(wpt.Position, 4326);

            element.SetValue(MapCanvas.PositionProperty, position);
            element.ToolTip = wpt.Name;
            element.Visibility = Visibility.Visible;
            element.Cursor = Cursors.Hand;
            element.ContextMenu = new ContextMenu();
            var nav2cmd = new MenuItem
            {
                Header = TH.Localise("H_NavigateTo"),
                ToolTip = TH.Localise("TT_NavigateToWpt"),
                Command = NavigateToCommand,
                CommandParameter = wpt
            };
            element.ContextMenu.Items.Add(nav2cmd);

            _mapView.GraphicsOverlay.OverlayCanvas.Children.Add(element);
            _visualElements.Add(element);

            return element;

        }
    }
    [ValueConversion(typeof(double), typeof(double))]
    public class LabelRotationConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Negates the incoming angle, which must be a double.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var angle = (double)value;
            return -angle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
