/*
 * Holds the active navigation target, either a route of waypoints loaded from the NAVIS database
 * or a single point of interest, and keeps its live figures up to date for data binding.
 * InitializeByRouteId, InitializeByPoi and InitializeByRoute first call Clear and then rebuild
 * Route, the current index and the last-used ids stored in the imported properties.
 * SetGpsCurrentPosition and SetGpsSpeedCourse store the latest fix and then call DoCalculation.
 * While IsNavigating is true, that call computes distance, bearing and time-to-go to the current
 * waypoint, the cross-track error, the total distance to go and the legs ahead. It then runs the
 * arrival-alarm check on the map control's dispatcher. Most setters raise PropertyChanged for
 * dependent properties too, because CurrentWaypoint and the formatted strings are computed on each
 * read.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using WELNEVEL.NAVIS.Commons;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using WELNEVEL.NAVIS.Commons.ValueConverters;
using System.Runtime.CompilerServices;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Localization;
using WELNEVEL.NAVIS.NavisDb.DataAccess;
using WELNEVEL.NAVIS.NavisDb;
using NLog;
using System.Windows.Threading;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    /// <summary>
    /// Exported for MEF composition. Notifications go through the Raise extension with a property
    /// expression, so a renamed property keeps its notification in step with the compiler.
    /// </summary>
    [Export]
    public class NavigationManagerModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Replacing the collection also turns off POI mode, which re-raises CurrentWaypoint and
        /// NextToGoWptFullName. The current index is not reset, so callers set CurrentWaypointIndex
        /// afterwards, as ReverseRoute does.
        /// </summary>
        public ObservableCollection<NavigationWaypoint> Route
        {
            get { return _route; }
            set
            {
                _route = value;
                IsTowardsPoi = false;
                PropertyChanged.Raise(() => Route);
            }
        }

        /// <summary>
        /// Stays -1 until a route is loaded. Clear does not reset it.
        /// </summary>
        public int SelectedRouteId { get { return _selectedRouteId; } }

        public string RouteName
        {
            get { return _routeName; }
            set
            {
                _routeName = value;
                PropertyChanged.Raise(() => RouteName);
            }
        }
        public string RouteDescription
        {
            get { return _routeDescription; }
            set
            {
                _routeDescription = value;
                PropertyChanged.Raise(() => RouteDescription);
            }
        }

        /// <summary>
        /// Taken from the database route in InitializeByRoute and not recomputed from the
        /// waypoints. Clear does not reset it.
        /// </summary>
        public double RouteLength { get { return _routeLength; } }

        public bool IsPrime { get; set; }

        /// <summary>
        /// Assigning a waypoint switches on POI mode and assigning null switches it off.
        /// CurrentWaypoint and the next-to-go name are re-raised because both read TowardsPoi while
        /// that mode is on.
        /// </summary>
        public NavigationWaypoint TowardsPoi
        {
            get { return _towardsPoi; }
            set
            {
                _towardsPoi = value;
                IsTowardsPoi = !(value == null);
                PropertyChanged.Raise(() => CurrentWaypoint);
                PropertyChanged.Raise(() => NextToGoWptFullName);
                PropertyChanged.Raise(() => TowardsPoi);
            }
        }


        public NavigationWaypoint SelectedWpt { get { return _selectedWpt; }
            set
            {
                _selectedWpt = value;
                PropertyChanged.Raise(() => SelectedWpt);
            }
        }

        /// <summary>
        /// Raises its notifications even when the value is unchanged, because CurrentWaypoint
        /// switches between TowardsPoi and the route entry on this flag.
        /// </summary>
        public bool IsTowardsPoi
        {
            get { return _isTowardsPoi; }
            set {
                _isTowardsPoi = value;   
                PropertyChanged.Raise(() => CurrentWaypoint);
                PropertyChanged.Raise(() => NextToGoWptFullName);
                PropertyChanged.Raise(() => IsTowardsPoi);
            }
        }

        /// <summary>
        /// In POI mode this returns TowardsPoi, even when the route is empty. Otherwise it returns
        /// the route entry at the index, or null when the index is out of range. For example, with
        /// three waypoints an index of 3 or -1 yields null.
        /// </summary>
        public NavigationWaypoint CurrentWaypoint
        {
            get {
                return (IsTowardsPoi ? TowardsPoi :
                       ((Route.Count > 0 && _currentWaypointIndex < Route.Count && _currentWaypointIndex >= 0 ? Route[_currentWaypointIndex] : null)));
            }
        }

        /// <summary>
        /// SetCurrentWaypoint ignores any index at or beyond Route.Count, but the notifications
        /// below are raised anyway. A negative index is stored, and CurrentWaypoint then reads
        /// null.
        /// </summary>
        public int CurrentWaypointIndex
        {
            get { return _currentWaypointIndex; }
            set {
                SetCurrentWaypoint(value);
                PropertyChanged.Raise(() => CurrentWaypointIndex);
                PropertyChanged.Raise(() => CurrentWaypoint);
                PropertyChanged.Raise(() => CurrentWaypointIndexFormated);
                PropertyChanged.Raise(() => NextToGoWptFullName);
            }
        }

        public string CurrentWaypointIndexFormated
        {
            get
            {
                // The index is shown 1-based, so index 0 of a 5-waypoint route passes 1 and 5,
                // plus the route name, to the localised format.
                return Route != null ? string.Format(TH.Localise("c_current_wpt_index_formated"), CurrentWaypointIndex + 1, Route.Count, RouteName) : "-";
            }
        }

        public string NextToGoWptFullName
        {
            get { return GetNextToGoWptFullName(); }
        }

        public int WaypointCount
        {
            get { return Route == null ? 0 : Route.Count; }
        }

        public double? Xte
        {
            get { return _xte; }
            set {
                _xte = value;
                PropertyChanged.Raise(() => Xte);
            }
        }
        /// <summary>
        /// Unlike Xte, this raises only on a real change. Nullable comparison treats null to null
        /// as equal.
        /// </summary>
        public double? DistanceToGo
        {
            get { return _distToGo; }
            set {
                if (_distToGo != value)
                {
                    _distToGo = value;
                    PropertyChanged.Raise(() => DistanceToGo);
                }
            }
        }

        public bool IsNavigating
        {
            get { return _isNavigating; }
            set {
                if (_isNavigating != value)
                {
                    _isNavigating = value;
                    PropertyChanged.Raise(() => IsNavigating);
                }
            }
        }

        public bool IsMob
        {
            get { return _isMob; }
            set
            {
                if (_isMob != value)
                {
                    _isMob = value;
                    PropertyChanged.Raise(() => IsMob);
                }
            }
        }

        public bool IsAlarm
        {
            get { return _isAlarm; }
            set {
                if (_isAlarm != value)
                {
                    _isAlarm = value;
                    PropertyChanged.Raise(() => IsAlarm);
                }
            }
        }

        public bool IsAlarmRefused
        {
            get { return _alarmRefused; }
            set
            {
                if (_alarmRefused != value)
                {
                    _alarmRefused = value;
                    PropertyChanged.Raise(() => IsAlarmRefused);
                }
            }
        }

        public bool IsAtRouteEnd
        {
            // For example, with 4 waypoints this is true at index 3. On an empty route the
            // comparison is against -1.
            get { return CurrentWaypointIndex == WaypointCount - 1; }
        }

        public void SetGpsCurrentPosition(Coordinate coord, int mapSRS)
        {
            // A new Coordinate is built from the fix. A null fix makes the next calculation blank
            // the current waypoint's distance, bearing and TTG.
            if (coord != null)
            {
                _gpsCoord = new Coordinate(coord);
            }
            else
            {
                _gpsCoord = null;
            }
            DoCalculation();
        }

        public void SetGpsSpeedCourse(double gpsSpeed, double gpsCourse)
        {
            // Speed is in knots, as DoCalculationFront converts it with KnotsToMs. NaN in either
            // value means no usable data.
            _gpsSpeed = gpsSpeed;
            _gpsCourse = gpsCourse;
            DoCalculation();
        }

        public void SetCurrentWaypoint(int waypointIndex)
        {
            // Only the upper bound is checked, so an index past the end is silently dropped. Any
            // move resets both alarm flags, because the alarm belongs to the waypoint that was
            // current.
            if (waypointIndex < _route.Count)
            {
                // A waypoint left in Goal state is put back to Ahead before the index moves away
                // from it.
                if (CurrentWaypoint != null && CurrentWaypoint.State == WaypointState.Goal)
                {
                    CurrentWaypoint.State = WaypointState.Ahead;
                }
                _currentWaypointIndex = waypointIndex;
                IsAlarm = false;
                IsAlarmRefused = false;
                DoCalculation();
            }
        }

        private void SetCurrentWaypointById(int waypointId)
        {
            // Only the first waypoint with that id is taken. An unknown id leaves the selection
            // unchanged.
            var wpt = Route.FirstOrDefault(p => p.WptId == waypointId);
            if (wpt != null)
            {
                if (CurrentWaypoint != null && CurrentWaypoint.State == WaypointState.Goal)
                {
                    CurrentWaypoint.State = WaypointState.Ahead;
                }
                // Going through the property raises the index notifications. Its setter already
                // runs SetCurrentWaypoint, so the alarm reset and calculation run again below.
                CurrentWaypointIndex = Route.IndexOf(wpt);
                IsAlarm = false;
                IsAlarmRefused = false;
                DoCalculation();
            }
        }

        public void Clear()
        {
            // ClearFront and the index reset run while the old waypoints still exist.
            // SetCurrentWaypoint rejects index 0 once the route is empty, so the reset only takes
            // effect in this order.
            ClearFront();
            CurrentWaypointIndex = 0;
            _properties.LastPoiId = null;
            _properties.LastRouteId = null;
            _properties.LastWptId = null;
            RouteName = string.Empty;
            // The existing collection is emptied in place rather than replaced, so Route is raised
            // explicitly below.
            Route.Clear();
            IsTowardsPoi = false;
            IsMob = false;
            IsAlarm = false;
            PropertyChanged.Raise(() => Route);
        }

        public void ReverseRoute()
        {
            // The Route setter leaves POI mode. ClearFront then recomputes the first and last
            // flags for the reversed order and marks every waypoint Ahead from index 0.
            Route = new ObservableCollection<NavigationWaypoint>(_route.Reverse());
            CurrentWaypointIndex = 0;
            ClearFront();
            DoCalculation();
        }

        public void InitializeByPoi(int? id, string name, string description, double x, double y, bool isMob)
        {
            Clear();

            _properties.LastPoiId = id;

            NavigationWaypoint start = null;

            // The current GPS fix becomes a start point named with the local time, so a POI target
            // still gets a leg to measure cross-track error against.
            if (_gpsCoord != null)
            {
                start = new NavigationWaypoint();
                start.Name = DateTime.Now.ToShortTimeString();
                start.SetPosition(_gpsCoord.Longitude, _gpsCoord.Latitude);
            }
            TowardsPoi = new NavigationWaypoint() { Name = name, Description = description, WptId = 1 };
            // Uses the same x-then-y order in which the start point passes longitude and latitude.
            TowardsPoi.SetPosition(x, y);
            // A man-overboard target, or one set without a fix, gets no route at all.
            // CurrentWaypoint still returns TowardsPoi because POI mode is on.
            if (!isMob && _gpsCoord != null)
            {
                _route.Add(start);
                _route.Add(TowardsPoi);
            }
            IsTowardsPoi = true;
            IsMob = isMob;
            // With the two-point route built, this looks up the POI's fixed id 1 so the index
            // points at it. With an empty route it finds nothing.
            SetCurrentWaypointById(TowardsPoi.WptId);
        }

        public void InitializeByPoi(Waypoint wpt)
        {
            InitializeByPoi(wpt.WaypointId, wpt.Name, wpt.Description, wpt.X, wpt.Y, wpt.WaypointType == WaypointTypeEnum.MOB);
        }

        /// <summary>
        /// Returns false when the waypoint is missing or any exception is thrown. A missing
        /// waypoint also clears the current target, while an exception leaves whatever state was
        /// reached.
        /// </summary>
        public bool InitializeByPoi(int poiId)
        {
            bool ret = false;
            try
            {
                using (NavisDAO dao = new NavisDAO())
                {
                    Waypoint wpt = dao.FindWaypointById(poiId);
                    if (wpt != null)
                    {
                        InitializeByPoi(wpt);
                        ret = true;
                    }
                    else
                    {
                        Clear();
                        logger.Error("WPT not found id=" + poiId);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException(null, ex);
            }
            return ret;
        }

        public bool InitializeByRoute(WELNEVEL.NAVIS.NavisDb.Route dbRoute, int? wptId)
        {
            // Set before Clear, which leaves this field alone.
            _selectedRouteId = dbRoute.RouteId;
            Clear();
            IsPrime = true;
            RouteName = dbRoute.Name;
            RouteDescription = dbRoute.Description;
            _routeLength = dbRoute.Length;
            _properties.LastRouteId = dbRoute.RouteId;
            _properties.LastWptId = wptId;

            NavigationWaypoint nvWpt;
            // Stored distance and bearing are copied first. The loop after the selection
            // recomputes them for every waypoint except the first.
            foreach (Waypoint wpt in dbRoute.Waypoints)
            {
                nvWpt = new NavigationWaypoint();
                nvWpt.Name = wpt.Name;
                nvWpt.WptId = wpt.WaypointId;
                nvWpt.Description = wpt.Description;
                nvWpt.SetPosition(wpt.X, wpt.Y);
                nvWpt.Distance = wpt.Distance;
                nvWpt.Bearing = wpt.Bearing;
                _route.Add(nvWpt);
            }

            // When wptId is null, navigation starts at the first waypoint. An id that is not in
            // the route leaves the index as Clear left it.
            if (wptId.HasValue)
            {
                SetCurrentWaypointById(wptId.Value);
            }
            else
            {
                CurrentWaypointIndex = 0;
            }

            // Each leg is measured from the previous waypoint, with the distance truncated to an
            // int. Waypoint 0 keeps the stored database values.
            for (int i = 1; i < Route.Count; i++)
            {
                Route[i].Distance = (int)Route[i - 1].Coord.Distance(Route[i].Coord);
                Route[i].Bearing = Route[i - 1].Coord.Bearing(Route[i].Coord);
                Route[i].BearingIsValid = true;
            }
            return true;
        }

        public bool InitializeByRouteId(int? routeId, int? wptId)
        {
            bool ret = false;

            // A null id returns false without touching the database or the current state.
            if (routeId.HasValue)
            {
                using (NavisDAO dao = new NavisDAO())
                {
                    WELNEVEL.NAVIS.NavisDb.Route dbRoute = null;
                    // A lookup exception is logged and leaves dbRoute null, so the not-found
                    // message is logged as well. Exceptions from InitializeByRoute are not caught
                    // here.
                    try
                    {
                        dbRoute = dao.FindRouteById(routeId.Value);
                        ret = dbRoute != null;
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException(null, ex);
                    }
                    if (dbRoute == null)
                    {
                        logger.Error("Route not found id=" + routeId);
                    }
                    else
                    {
                        _selectedRouteId = routeId.Value;
                        ret = InitializeByRoute(dbRoute, wptId);
                    }
                }
            }

            return ret;
        }

        public void ClearFront()
        {
            IsAlarm = false;
            IsAlarmRefused = false;
            Xte = null;
            DistanceToGo = null;

            // The first and last flags are only set for routes of two or more waypoints. A single
            // waypoint keeps its flags.
            int lastIndex = _route.Count - 1;
            if (lastIndex > 0)
            {
                _route[0].IsFirst = true;
                _route[0].IsLast = false;
                _route[lastIndex].IsLast = true;
                _route[lastIndex].IsFirst = false;
            }

            if (Route.Count > 0)
            {
                // For example, with 5 waypoints and index 2, waypoints 0 and 1 become Omitted
                // unless already Passed, and waypoints 2 to 4 become Ahead with their arrival time
                // and TTG cleared.
                foreach (var wpt in Route.Where((a, i) => i < CurrentWaypointIndex))
                {
                    if (wpt.State != WaypointState.Passed)
                    {
                        wpt.State = WaypointState.Omitted;
                        wpt.ArrivalTime = null;
                        wpt.Ttg = null;
                    }
                }
                foreach (var wpt in Route.Where((a, i) => i >= CurrentWaypointIndex))
                {
                    wpt.State = WaypointState.Ahead;
                    wpt.ArrivalTime = null;
                    wpt.Ttg = null;
                }
            }
        }

        #region Privates

        private string GetNextToGoWptFullName()
        {
            string ret = string.Empty;

            if (CurrentWaypoint != null)
            {
                ret = CurrentWaypoint.FullName;
                if (!IsTowardsPoi)
                {
                    // Route mode appends the 1-based position, so index 2 of 4 gives "  [3/4]".
                    ret += string.Format("  [{0}/{1}]", CurrentWaypointIndex + 1, Route.Count);
                }
            }
            return ret;
        }

        private void DoCheck()
        {
            // Skipped only when the target is a man-overboard POI.
            if(!_isTowardsPoi || !_isMob)
            {
                // Invoke blocks until the map control's dispatcher has run the check at background
                // priority, so the ring radius and alarm flags are read on that thread.
                _mapView.MapControl.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
                {
                    int rad = _mapView.FixedRangeRingRadius;

                    // Arrival needs a fix, a known course, an active arrival action and a current
                    // distance inside the fixed range ring. A null distance never counts as close.
                    bool isCloseEnough = (_gpsCoord != null && !double.IsNaN(_gpsCourse) && CurrentWaypoint != null && _properties.IsArrivalActionActive && CurrentWaypoint.Distance < rad);

                    if(IsAlarm && !isCloseEnough)
                    {
                        // Hysteresis: with a radius of 100 the alarm switches on below 100 and off
                        // only above 110, so a position between the two keeps its state.
                        double limitDistance = 1.1 * rad;
                        if (CurrentWaypoint.Distance > limitDistance)
                        {
                            IsAlarm = false;
                        }
                    }
                    if (!IsAlarm && isCloseEnough)
                    {
                        IsAlarm = true;
                    }
                }));
            }
        }

        private void DoCalculation()
        {
            // Nothing is recalculated while not navigating. In POI mode there are no legs ahead to
            // compute.
            if (IsNavigating)
            {
                DoCalculationCurrent();
                if (!IsTowardsPoi)
                {
                    DoCalculationFront();
                }
                DoCheck();
            }
        }

        /// <summary>
        /// Speed in knots below which TTG is left null rather than divided by a near-zero speed.
        /// </summary>
        private const double MIN_SPEED_FOR_TTG_CALC = 0.01;

        private void DoCalculationFront()
        {
            // Only waypoints after the current one get leg values. Each TTG is the time for that
            // single leg, not a running total.
            for (int i = CurrentWaypointIndex + 1; i < Route.Count; i++)
            {
                if (i > 0) //only going fwd so will always be true. Left here to be able to go back later if needed
                {
                    Route[i].Distance = (int)Route[i - 1].Coord.Distance(Route[i].Coord);
                    Route[i].Bearing = Route[i - 1].Coord.Bearing(Route[i].Coord);
                    Route[i].BearingIsValid = true;
                    if (double.IsNaN(_gpsSpeed) || _gpsSpeed < MIN_SPEED_FOR_TTG_CALC)
                    {   //Stopped, can't calculate TTG
                        Route[i].Ttg = null;
                    }
                    else
                    {
                        if (Route[i].Distance.HasValue)
                        {
                            // For example, Distance 1852 at 10 knots, about 5.144 per second after
                            // KnotsToMs, gives 360 seconds.
                            Route[i].Ttg = new TimeSpan(0, 0, (int)(Route[i].Distance / SpeedConverter.KnotsToMs(_gpsSpeed)).Value);
                        }
                    }
                }
            }
        }

        private void DoCalculationCurrent()
        {
            // A known course is required even though only position and speed are used below.
            if (_gpsCoord != null && !double.IsNaN(_gpsCourse) && CurrentWaypoint != null)
            {
                CurrentWaypoint.Distance = (int)(_gpsCoord.Distance(CurrentWaypoint.Coord));
                CurrentWaypoint.Bearing = _gpsCoord.Bearing(CurrentWaypoint.Coord);
                CurrentWaypoint.BearingIsValid = true;
                if (double.IsNaN(_gpsSpeed) || _gpsSpeed < MIN_SPEED_FOR_TTG_CALC)
                    CurrentWaypoint.Ttg = null;
                else
                    CurrentWaypoint.Ttg = new TimeSpan(0, 0, (int)(CurrentWaypoint.Distance / SpeedConverter.KnotsToMs(_gpsSpeed)).Value);

                // The cross-track error is measured against the leg from the previous route
                // waypoint. In POI mode with a start point, this is the leg from the start to the
                // POI.
                if (_currentWaypointIndex > 0)
                {
                    Coordinate startPatternCoord = Route[_currentWaypointIndex - 1].Coord;
                    Coordinate endPatternCoord = CurrentWaypoint.Coord;
                    Xte = _gpsCoord.CrossTrackDistance(startPatternCoord, endPatternCoord);
                }
                else
                {
                    Xte = null;
                    DistanceToGo = null;
                }
                double distToGo = 0;
                // Distance to go sums the stored leg distances after the current waypoint plus the
                // direct distance to it. For example, 500 plus legs of 1000 and 700 gives 2200.
                Route.Where((wpt, i) => i > _currentWaypointIndex && wpt.Distance.HasValue).ForEach(wpt => distToGo += wpt.Distance.Value);
                if (CurrentWaypoint.Distance != null)
                {
                    distToGo += CurrentWaypoint.Distance.Value;
                }
                DistanceToGo = distToGo;
            }
            else
            {
                if (CurrentWaypoint != null)
                {
                    CurrentWaypoint.Distance = null;
                    CurrentWaypoint.Bearing = null;
                    CurrentWaypoint.BearingIsValid = false;
                    CurrentWaypoint.Ttg = null;
                }
                Xte = null;
                DistanceToGo = null;
            }
        }

        /// <summary>
        /// NaN until the first SetGpsSpeedCourse call, which keeps TTG and the arrival check
        /// disabled.
        /// </summary>
        double _gpsSpeed = double.NaN, _gpsCourse = double.NaN;
        Coordinate _gpsCoord = null;
        #endregion

        #region Members

        private double? _xte;
        private double? _distToGo;
        private int _currentWaypointIndex;
        private string _routeName;
        private string _routeDescription;
        private double _routeLength;
        private NavigationWaypoint _towardsPoi;
        private NavigationWaypoint _selectedWpt;
        private bool _isAlarm;
        private bool _alarmRefused;
        private bool _isNavigating;
        private bool _isTowardsPoi;
        private bool _isMob;

        private int _selectedRouteId = -1;
        private ObservableCollection<NavigationWaypoint> _route = new ObservableCollection<NavigationWaypoint>();

        /// <summary>
        /// Holds the last POI, route and waypoint ids, which Clear resets and the Initialize
        /// methods fill.
        /// </summary>
        [Import]
        NavigationPluginProperties _properties = null;

        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the fixed range-ring radius and the dispatcher used by DoCheck.
        /// </summary>
        [Import]
        private IMapView _mapView;

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
