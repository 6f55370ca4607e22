/*
 * Connects GPS and routing events from the event manager to the navigation window and model, and
 * publishes navigation state back out. OnImportsSatisfied registers five incoming event names and
 * subscribes to the properties Updated and model PropertyChanged events. NotifyEvent routes each
 * incoming event and queues most window work onto the window's dispatcher; a GPS update that finds
 * a current waypoint ends by raising a navigation data event. Model IsAlarm changes either show an
 * arrival alert or accept the alarm at once, depending on the properties. The first properties
 * update resumes the last stored POI or route navigation, and DisposeImpl undoes the subscriptions
 * once.
 */
using System;
using System.Windows;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using NLog;

using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.NAVIS.Commons;
using WELNEVEL.NAVIS.NavisDb;
using WELNEVEL.SystemEx;
using WELNEVEL.NAVIS.Plugins.NavigationPlugin.Properties;
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    /// <summary>
    /// Exported for MEF composition; every [Import] field below is filled before the framework
    /// calls OnImportsSatisfied.
    /// </summary>
    [Export]
    public class NavigationPlugin : SinglePlugin
    {
        // Will be injected automatically by framework
        [Import]
        private NavigationManagerWindow _window = null;
        // Will be injected automatically by framework
        [Import]
        private MapVisualizer _mapVisualizer = null;
        // Will be injected automatically by framework
        [Import]
        private IMapView _mapView = null;
        // Will be injected automatically by framework
        [Import]
        private NavigationPluginProperties _properties = null;
        /// <summary>
        /// Model whose IsNavigating flag gates the rename, change and GPS handling, and whose
        /// IsAlarm changes drive the arrival alert.
        /// </summary>
        [Import]
        private NavigationManagerModel _model = null;

        /// <summary>
        /// Set at the end of DisposeImpl so that unsubscribing, closing the alert and releasing the
        /// event handler run at most once, even if Dispose is called again.
        /// </summary>
        private bool _isDisposed = false;

        #region Constants

        // Events
        private const string ACTIVATE_ROUTE = "WELNEVEL.NAVIS.Plugins.RoutingPlugin:activate_route";
        /// <summary>
        /// Incoming POI activation; its Data must hold an int under "poiId" or the event is
        /// ignored.
        /// </summary>
        private const string ACTIVATE_POI = "WELNEVEL.NAVIS.Plugins.RoutingPlugin:activate_poi";
        /// <summary>
        /// Incoming route rename; applied only to the route currently selected for navigation.
        /// </summary>
        private const string RENAME_ROUTE = "WELNEVEL.NAVIS.Plugins.RoutingPlugin:rename_route";
        /// <summary>
        /// Incoming route change; its Data carries "routeId", "length" and the changed Route object
        /// under "route".
        /// </summary>
        private const string CHANGE_ROUTE = "WELNEVEL.NAVIS.Plugins.RoutingPlugin:change_route";
        /// <summary>
        /// Incoming GPS update; its Data carries "fix", "course", "speed" and optionally "latitude"
        /// and "longitude".
        /// </summary>
        private const string GPS_POSITION = "cz.welnevel.navis.plugins.gps:position";
        private const string GPS_ERROR = "cz.welnevel.navis.plugins.gps:error";
        
        /// <summary>
        /// Names of the events this plugin raises itself: navigation state change, periodic
        /// navigation data, and MOB creation.
        /// </summary>
        private const string PUBLISHED_MESSAGE_StateChange = "WELNEVEL.NAVIS.Plugins.Navigation:state_change";
        private const string PUBLISHED_MESSAGE_NaviData = "WELNEVEL.NAVIS.Plugins.Navigation:data";
        private const string PUBLISHED_MESSAGE_NaviCreateMOB = "WELNEVEL.NAVIS.Plugins.Navigation:create_MOB";

        #endregion Constants

        /// <summary>
        /// Delegates are kept in fields so that DisposeImpl and _properties_Updated can remove the
        /// same handlers that OnImportsSatisfied added.
        /// </summary>
        private EventHandler properties_UpdatedHandler;
        private System.ComponentModel.PropertyChangedEventHandler model_PropertyChangedHandler;

        /// <summary>
        /// Created lazily by the first alarm handled in ask mode, then reused for later alarms;
        /// closed by DisposeImpl and CloseAlertWindow.
        /// </summary>
        private SimpleAlert _alertWindow;

        #region IDisposable Members

        /// <summary>
        /// DisposeImpl runs whatever the value of disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            logger.Info("");

            DisposeImpl();
            
        }

        #endregion IDisposable Members

        public override string Title
        {
            // The window title comes from the localisation key "title".
            get { return ATranslator<TH>.Localise("title"); }
        }

        public void DisposeImpl()
        {
            if (!_isDisposed)
            {
                // Removes the two handlers added in OnImportsSatisfied so the properties and model
                // no longer call into a disposed plugin.
                _properties.Updated -= properties_UpdatedHandler;
                _model.PropertyChanged -= model_PropertyChangedHandler;
                
                if (_alertWindow != null)
                {
                    _alertWindow.RemoveDelayTimer();
                    _alertWindow.Close();
                }

                // Drops the event registrations made in OnImportsSatisfied, so NotifyEvent stops
                // receiving GPS and routing events.
                _eventManager.ReleaseEventHandler(this);
                _isDisposed = true;
            }
        }

        #region IPlugin Members

        //Will be called by framework when framework finishes injecting plugin dependencies
        public override void OnImportsSatisfied()
        {
  
            // initialize class variables and settings according to plugin configuration
            try
            {
                _mapVisualizer.Initialize();

                // register event handler to be notified when event happens
                _eventManager.RegisterEvent(this, GPS_POSITION);
                // These five names match the cases in NotifyEvent; any other event that reaches
                // NotifyEvent throws PluginEventException.
                _eventManager.RegisterEvent(this, ACTIVATE_ROUTE);
                _eventManager.RegisterEvent(this, RENAME_ROUTE);
                _eventManager.RegisterEvent(this, CHANGE_ROUTE);
                _eventManager.RegisterEvent(this, ACTIVATE_POI);

                // Gives the window a back-reference so it can call the Send methods and
                // CloseAlertWindow on this plugin.
                _window.NavigationPlugin = this;

                // Exposes the window's MOB command through the Commands singleton so code outside
                // this window can trigger it.
                Singleton<Commands>.Instance.CreateMobCommand = _window.MobCommand;

                properties_UpdatedHandler = new EventHandler(_properties_Updated);
                _properties.Updated += properties_UpdatedHandler;

                model_PropertyChangedHandler = new System.ComponentModel.PropertyChangedEventHandler(_model_PropertyChanged);
                _model.PropertyChanged += model_PropertyChangedHandler;

            }
            catch (Exception e)
            {
                // The error is logged and then rethrown, so a failed setup still stops
                // composition.
                logger.ErrorException(null, e);
                throw;
            }
        }

        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        
        // HANDLERS

        void _model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsAlarm changes are handled, and only while the arrival action is enabled in
            // the properties.
            if (e.PropertyName == "IsAlarm" && _properties.IsArrivalActionActive)
            {

                if (_properties.IsArrivalActionAsk)
                {
                    // In ask mode the alert is built on the window's dispatcher after this handler
                    // returns, so the alarm state is checked again inside the queued action.
                    _window.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // An alarm the user already refused does not reopen the alert.
                        if (_model.IsAlarm && !_model.IsAlarmRefused)
                        {
                            if (_alertWindow == null)
                            {
                                _alertWindow = new SimpleAlert();
                                _alertWindow.AcceptAlarmCommand = _window.AcceptAlarmCommand;
                            }
                            
                            // An open alert grows a chain of waypoint names: a title ending in "A"
                            // becomes "... A > B" when waypoint B's alarm arrives before the user
                            // answers.
                            if (_alertWindow.IsOpen)
                            {
                                _alertWindow.Title = _alertWindow.Title + " > " + _model.CurrentWaypoint.FullName;
                            }
                            else
                            {
                                _alertWindow.BeginAlert();
                                _alertWindow.Title = ATranslator<TH>.Localise("c_arrival_to") + " " + _model.CurrentWaypoint.FullName;
                            }

                            // The message depends on the target: a POI asks only for acceptance,
                            // the last route waypoint reports the goal reached, and any other
                            // waypoint asks whether to move to the next one.
                            if (_model.IsTowardsPoi)
                            {
                                _alertWindow.Message = ATranslator<TH>.Localise("c_accept");
                            }
                            else
                            { 
                                if (_model.IsAtRouteEnd)
                                {
                                    _alertWindow.Message = ATranslator<TH>.Localise("c_goal_reached");
                                }
                                else
                                {
                                    _alertWindow.Message = ATranslator<TH>.Localise("c_move_to_next") + " ?";
                                }
                            }

                            if (_properties.IsArrivalNotificationSound)
                            {
                                _window.PlayArrivalNotificationSound();
                            }
                        }
                    }));
                }
                else
                {
                    // Without ask mode the alarm is accepted at once by running AcceptAlarmCommand
                    // with "true", on the UI thread.
                    if (_model.IsAlarm)
                    {
                        _window.Dispatcher.BeginInvoke((Action)( () =>
                        {
                            _window.AcceptAlarmCommand.Execute("true");
                        
                            if (_properties.IsArrivalNotificationSound)
                            {
                                _window.PlayArrivalNotificationSound();
                            }
                        }));
                    }
                }
            }
        }

        public override void  NotifyEvent(IPluginInfo sender, PluginEvent e)
        {
            // Only a null event is rejected here; a missing Data key is handled separately in each
            // case below.
            if (e == null)
                throw new ArgumentException("PluginEvent can't be null");

            switch (e.Name)
            {
                case ACTIVATE_ROUTE:
                    // A value stored under "routeId" must be a boxed int or null for this cast to
                    // succeed.
                    int? routeId = e.Data.ContainsKey("routeId") ? (int?) e.Data["routeId"] : null;
                    int? wptId = e.Data.ContainsKey("wptId") ? (int?) e.Data["wptId"] : null;
                    // Navigation starts if either id is present; doStop true also stores both ids
                    // as the last navigation in the properties.
                    if (routeId != null || wptId != null)
                    {
                        _window.Dispatcher.BeginInvoke((Action)(() =>
                            StartNavigateToRoute(true, routeId, wptId)));
                    }
                    break;
                case ACTIVATE_POI:

                    if (e.Data.ContainsKey("poiId"))
                    {
                        int poiId = (int)e.Data["poiId"];
                        _window.Dispatcher.BeginInvoke((Action)(() =>
                            StartNavigateToPoi(true, poiId)));
                    }
                    break;
                case RENAME_ROUTE:
                    // Renames are applied only while navigating and only when the id matches the
                    // selected route; the model is updated on the UI thread.
                    if (_model.IsNavigating)
                    {
                        int? toRenameRouteId = e.Data.ContainsKey("routeId") ? (int?) e.Data["routeId"] : null;
                        string newName = e.Data.ContainsKey("routeName") ? (string)e.Data["routeName"] : null;
                        string newDesc = e.Data.ContainsKey("routeDesc") ? (string)e.Data["routeDesc"] : null;
                        if (toRenameRouteId != null && _model.SelectedRouteId == toRenameRouteId)
                        {
                            _window.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                _model.RouteName = newName;
                                _model.RouteDescription = newDesc;
                            }));
                        }
                    }
                    break;
                case CHANGE_ROUTE:
                    if (_model.IsNavigating)
                    {
                        int? chRouteId = e.Data.ContainsKey("routeId") ? (int?)e.Data["routeId"] : null;
                        double? length = e.Data.ContainsKey("length") ? (double?)e.Data["length"] : null;
                        // A prompt is shown only when the length differs by 10 or more. With
                        // RouteLength 1245, a length of 1250 (difference 5) is ignored, while 1260
                        // (difference 15) triggers the prompt.
                        if (_model.IsPrime && chRouteId != null && _model.SelectedRouteId == chRouteId && length != null &&
                            !IsApproximatelyEqual((double) length, _model.RouteLength, 10.0))
                        {
                            // IsPrime is cleared before asking, so further change events skip the
                            // prompt until IsPrime is set again.
                            _model.IsPrime = false;
                            Route dbRoute = (Route) e.Data["route"];

                            // Invoke is synchronous here, so this handler blocks until the user
                            // answers the Yes/No question.
                            _window.Dispatcher.Invoke((Action) (() =>
                                {
                                    MessageBoxResult result = MessageBox.Show(ATranslator<TH>.Localise("T_ROUTE_CHANGE"), "",
                                                                              MessageBoxButton.YesNo,
                                                                              MessageBoxImage.Question);
                                    if (result == MessageBoxResult.Yes)
                                    {
                                        // Navigation restarts with the changed Route object,
                                        // keeping the waypoint currently being approached.
                                        StartNavigateToRoute(true, dbRoute,
                                                             _model.CurrentWaypoint.WptId);
                                    }
                                }
                            ));
                        }
                    }
                    break;
                case GPS_POSITION:
                    if (_model.IsNavigating)
                    {
                        // A missing "fix" key counts as no fix, so Error becomes true and course,
                        // speed and position are not read.
                        _window.SpeedModel.Error = !(e.Data.ContainsKey("fix") ? (bool)e.Data["fix"] : false);
                        if (!_window.SpeedModel.Error)
                        {
                            // With a fix, "course" and "speed" must be present as doubles, or the
                            // cast throws.
                            _window.SpeedModel.Course = (double)e.Data["course"];
                            _window.SpeedModel.Speed = (double)e.Data["speed"];
                            _window.Model.SetGpsSpeedCourse(_window.SpeedModel.Speed, _window.SpeedModel.Course);
                        }

                        // A position is set only with a fix and both coordinates. Otherwise
                        // latitude and longitude become NaN and a null position is passed to the
                        // model.
                        if (!_window.SpeedModel.Error
                            && e.Data.ContainsKey("longitude") && e.Data.ContainsKey("latitude"))
                        {
                            _window.SpeedModel.Latitude = (double)e.Data["latitude"];
                            _window.SpeedModel.Longitude = (double)e.Data["longitude"];

                            // Coordinate takes longitude first, then latitude, and the map view's
                            // SRS is passed with it.
                            _window.Model.SetGpsCurrentPosition(new Coordinate(_window.SpeedModel.Longitude, _window.SpeedModel.Latitude), _mapView.MapSRS);
                        }
                        else
                        {
                            _window.SpeedModel.Latitude = Double.NaN;
                            _window.SpeedModel.Longitude = Double.NaN;
                            _window.Model.SetGpsCurrentPosition(null, _mapView.MapSRS);
                        }

                        // Navigation data is published after every GPS update while a current
                        // waypoint exists.
                        if (_model.IsNavigating && _model.CurrentWaypoint != null)
                            SendNavigationEvent();
                    } 
                    break; 
                default:
                    // Any event name not registered in OnImportsSatisfied ends up here.
                    throw new PluginEventException("Unhandled event");
            }
        }

        /// <summary>
        /// Reads CurrentWaypoint without a null check, so it relies on the caller to make sure a
        /// waypoint exists.
        /// </summary>
        public void SendNavigationEvent()
        {
            var evt = new PluginEvent(PUBLISHED_MESSAGE_NaviData);
            evt.Data.Add("bearing", _window.Model.CurrentWaypoint.Bearing);
            evt.Data.Add("distance", _window.Model.CurrentWaypoint.Distance);
            evt.Data.Add("ttg", _window.Model.CurrentWaypoint.Ttg);
            evt.Data.Add("xte", _window.Model.Xte);
            evt.Data.Add("isAlarm", _window.Model.IsAlarm);
            _eventManager.RaiseEvent(this, evt);
        }

    
        /// <summary>
        /// The MOB payload carries name, creation time and position, with longitude and latitude as
        /// separate doubles.
        /// </summary>
        public void SendCreateMOBEvent(DateTime timeCreated, string name, double lon, double lat)
        {
            var evt = new PluginEvent(PUBLISHED_MESSAGE_NaviCreateMOB);
            evt.Data.Add("name", name);
            evt.Data.Add("time", timeCreated);
            evt.Data.Add("lon", lon);
            evt.Data.Add("lat", lat);
            _eventManager.RaiseEvent(this, evt);
        }


        /// <summary>
        /// Name is sent as an empty string when there is no current waypoint, so subscribers can
        /// still read that key.
        /// </summary>
        public void SendNavigationStateChange()
        {
            var evt = new PluginEvent(PUBLISHED_MESSAGE_StateChange);
            evt.Data.Add("IsNavigating", _window.Model.IsNavigating);
            evt.Data.Add("IsTowardsPoi", _window.Model.IsTowardsPoi);
            evt.Data.Add("Name", (_window.Model.CurrentWaypoint == null) ? string.Empty : _window.Model.CurrentWaypoint.Name);
            evt.Data.Add("RouteName", _window.Model.RouteName);
            _eventManager.RaiseEvent(this, evt);
        }

        /// <summary>
        /// Does nothing if no alert has been created yet.
        /// </summary>
        public void CloseAlertWindow()
        {
            if (_alertWindow != null)
                _alertWindow.CloseWindow();
        }

        #endregion IPlugin Members


        //Handlers

        void _properties_Updated(object sender, EventArgs e)
        {
            try
            {
                // Removes itself first, so the last navigation is restored only on the first
                // properties update; later updates don't restart navigation.
                _properties.Updated -= properties_UpdatedHandler;
                // A stored POI wins over a stored route. With neither stored, nothing starts.
                if (_properties.LastPoiId != null)
                {
                    // doStop is false, so the stored ids are not written back while they are being
                    // restored.
                    StartNavigateToPoi(false, _properties.LastPoiId);
                }
                else if (_properties.LastRouteId != null)
                {
                    StartNavigateToRoute(false, _properties.LastRouteId, _properties.LastWptId);
                }
            }
            catch (Exception exception)
            {
                logger.ErrorException(null, exception);
                throw;
            }
        }

 

        /// <summary>
        /// poiId.Value throws on null. Both callers pass a non-null id: NotifyEvent checks for the
        /// key, and _properties_Updated checks LastPoiId.
        /// </summary>
        void StartNavigateToPoi(bool doStop, int? poiId)
        {
            _window.Clear();

            // The map and navigation start only if the model accepts the POI.
            if (_window.Model.InitializeByPoi(poiId.Value))
            {
                _mapVisualizer.Load();
                _window.StartNavigation();
            }
        }

        /// <summary>
        /// Takes a Route object instead of an id; only the CHANGE_ROUTE prompt calls this overload.
        /// </summary>
        void StartNavigateToRoute(bool doStop, Route route, int? wptId)
        {
            // With doStop true, this route is stored as the last navigation in place of any POI,
            // so a later properties update restores it; the window is then cleared.
            if (doStop)
            {
                _properties.LastPoiId = null;
                _properties.LastRouteId = route.RouteId;
                _properties.LastWptId = wptId;

                _window.Clear();
            }

            if (_window.Model.InitializeByRoute(route, wptId))
            {
                _mapVisualizer.Load();
                _window.StartNavigation();
            }
        }

        void StartNavigateToRoute(bool doStop, int? routeId, int? wptId)
        {
            if (doStop)
            {
                _properties.LastPoiId = null;
                _properties.LastRouteId = routeId;
                _properties.LastWptId = wptId;

                _window.Clear();
            }

            // The map is loaded and navigation started only when the model accepts the route id
            // and waypoint.
            if (_window.Model.InitializeByRouteId(routeId, wptId))
            {
                _mapVisualizer.Load();
                _window.StartNavigation();
            }
        }


        private bool IsApproximatelyEqual(double x, double y, double acceptableVariance)
        {
            // The comparison is strict, so a difference exactly equal to the variance counts as
            // not equal: for 1255 against 1245 with variance 10.0 this returns false.
            return (Math.Abs(x - y) < acceptableVariance);
        }
    }

}
