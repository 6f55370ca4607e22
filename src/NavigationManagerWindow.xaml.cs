/*
 * Hosts the navigation plugin's panel and connects the user interface to the navigation model. MEF
 * fills the imported model, map visualizer, map view, control manager and plugin properties after
 * construction. OnImportsSatisfied then hands lazily built commands to the map context menu, the
 * ribbon buttons, the next/previous panel, the map visualizer and the shortcut messages. Those
 * commands open the route or POI dialogs, step through waypoints, accept arrival alarms, reverse
 * the route or create a MOB target. Each one updates the model, reloads the visualizer and goes
 * through StartNavigation or Stop, which report state changes to the NavigationPlugin property and
 * record the last route, POI and waypoint in the shared plugin properties.
 */
#region using
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Media.Animation;
using System.Timers;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

using NLog;

using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.WPF;
using WELNEVEL.SystemEx.Localization;
using WELNEVEL.NAVIS.Commons;
using WELNEVEL.NAVIS.Plugins.NavigationPlugin.Shortcuts;
using WELNEVEL.Framework.Rawe.Core;

using ThinkGeo.MapSuite.Core;
using Window = System.Windows.Window;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
#endregion

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin {
    [Export]
    public partial class NavigationManagerWindow : UserControl, IPluginWindow, INotifyPropertyChanged, IPartImportsSatisfiedNotification, IDisposable {

        // Define logger
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        // Imports
        [Import]
        private NavigationPluginProperties _properties = null; // singleton

        /// <summary>
        /// Filled by MEF after the constructor has run, so the Model property and every command
        /// predicate that reads it may only be used once imports are satisfied.
        /// </summary>
        [Import]
        private NavigationManagerModel _model;

        /// <summary>
        /// Draws the loaded route or POI and receives the NavigateTo and ReverseRoute commands in
        /// OnImportsSatisfied.
        /// </summary>
        [Import]
        private MapVisualizer _mapVisualizer;

        /// <summary>
        /// May be absent. In that case no context menu entries are created, and Dispose has nothing
        /// to remove.
        /// </summary>
        [Import]
        private IMapView _mapView;

        /// <summary>
        /// Used to show this panel whenever navigation starts or a MOB is created, and by
        /// ToggleWindowVisibleCommand.
        /// </summary>
        [Import]
        private IControlManager _controlManager;

        /// <summary>
        /// Each command field below stays null until its public property is first read, and is then
        /// reused for the lifetime of the window.
        /// </summary>
        private RelayCommand _startCommand;     //Dialog command
        private RelayCommand _stopCommand;
        private RelayCommand _nextCommand;
        private RelayCommand _prevCommand;
        private RelayCommand _setGoalCommand;   //Dialog command
        private RelayCommand _acceptCommand;
        private RelayCommand _muteCommand;  //Dialog command
        private RelayCommand _centerAtCommand;
        private RelayCommand _showDetailsCommand;
        private RelayCommand _zoomToRouteCommand;
        private RelayCommand _gotoPoiCommand;   //Dialog command
        private RelayCommand _reverseRouteCommand;
        private RelayCommand _mobCommand;
        private RelayCommand _navigateToWptCommand;

        /// <summary>
        /// Built on first access like the RelayCommand fields, but held as ICommand.
        /// </summary>
        private ICommand _toggleWindowVisibleCommand;

        /// <summary>
        /// Backing field for SpeedModel. The constructor assigns a fresh instance, and the MOB
        /// command reads its Latitude and Longitude.
        /// </summary>
        private SpeedModel _speedModel;

        // Track whether Dispose has been called.
        protected bool disposed = false;

        /// <summary>
        /// Parent entry added to the map context menu. It is kept so that Dispose can remove the
        /// same instance again.
        /// </summary>
        private MenuItem _NavigateMenuItems;
        /// <summary>
        /// Child entries of _NavigateMenuItems, which open the route and POI selection dialogs.
        /// </summary>
        private MenuItem _SelectRouteMenuItem;
        private MenuItem _SelectPoiMenuItem;

        /// <summary>
        /// Backing field for IsWindowVisible. ToggleWindowVisibleCommand reads it.
        /// </summary>
        private bool isWindowVisible;

        /// <summary>
        /// Only UI-local setup happens here, because the imported fields are still null until MEF
        /// finishes composition.
        /// </summary>
        public NavigationManagerWindow() {
            InitializeComponent();

            // Set Binding for localised Title
            this.SetBinding(NavigationManagerWindow.TitleProperty, new Binding("Value") {
                Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData("title", typeof(TH))
            });
            
            // initialize SpeedModel
            this.SpeedModel = new SpeedModel();

            //　使うプロパティ（バインディング先）を指定
            userControlNavigation.DataContext = this;
        }

        #region Destructor, Dispose

        // The class destructor.
        ~NavigationManagerWindow() {
            // The object went out of scope and finalize is called
            // Lets call dispose in to release unmanaged resources
            // the managed resources will anyways be released when GC 
            // runs the next time.
            DisposeImpl(false);
        }

        // This Dispose method is from IDisposeable interface
        // Implement it so that you can "use" the object in a using 
        // clause
        public void Dispose() {
            // Calling Dispose(true) is required so that a derived
            // class can have its Dispose called
            DisposeImpl(true);
            // The finalizer would only repeat the disposed flag, so it is suppressed after an
            // explicit dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The managed branch closes the plugin's resources and removes the context menu entry from
        /// the map. With disposing false, only the flag is set, so the finalizer never touches
        /// other objects.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
				// Dispose managed resources.
                if (this.NavigationPlugin != null) {
                    // NavigationPlugin is assigned from outside, so it may still be null here.
                    this.NavigationPlugin.DisposeImpl();
                }
                if (_mapView != null) {
                    if (_NavigateMenuItems != null) {
                        _mapView.RemoveContextMenuItem(_NavigateMenuItems);
                        _NavigateMenuItems = null;
                    }
                    _mapView = null;
                }
			}

            // Call the appropriate methods to clean up unmanaged resources here.
            // If disposing is false, only the following code is executed.

            // Mark as disposed state
            disposed = true;
        }

        /// <summary>
        /// Guard that runs Dispose(bool) at most once. A second Dispose or a later finalizer only
        /// sets the flag again.
        /// </summary>
        private void DisposeImpl(bool disposing) {
            //Check to see if Dispose has already been called.
            if (!this.disposed) {       //Dispose() not called so far
                Dispose(disposing);
            }
            disposed = true;
        }

        #endregion Destructor, Dispose

        #region IPluginWindow

        /// <summary>
        /// Fixed text reported through IPluginWindow.
        /// </summary>
        public string Description {
            get {
                return "Navigation support window";
            }
        }


        /// <summary>
        /// Registered with Inherits, so child elements can read the title. The constructor binds it
        /// to the localised "title" text.
        /// </summary>
        static public readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(NavigationManagerWindow),
                new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// A binding updates the dependency property directly, without this private setter, so
        /// PropertyChanged is raised only when code assigns Title.
        /// </summary>
        public string Title {
            get {
                return (string)GetValue(TitleProperty);
            }
            private set {
                SetValue(TitleProperty, value);
                PropertyChanged.Raise(() => Title);
            }
        }


        /// <summary>
        /// Inheritable icon property. No code here assigns it.
        /// </summary>
        static public readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(System.Windows.Media.Imaging.BitmapSource),
            typeof(NavigationManagerWindow),
            new FrameworkPropertyMetadata((System.Windows.Media.Imaging.BitmapSource)null,
                FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// As with Title, PropertyChanged is raised only through the private setter.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource Icon {
            get {
                return (System.Windows.Media.Imaging.BitmapSource)GetValue(IconProperty);
            }
            private set {
                SetValue(IconProperty, value);
                PropertyChanged.Raise(() => Icon);
            }
        }

        /// <summary>
        /// The panel always allows the user to close it and to float it.
        /// </summary>
        public bool CanUserClose {
            get {
                return true;
            }
        }

        public bool CanFloat {
            get {
                return true;
            }
        }

        /// <summary>
        /// Plain CLR property, with no check for an unchanged value. Every assignment raises
        /// PropertyChanged.
        /// </summary>
        public bool IsWindowVisible {
            get {
                return this.isWindowVisible;
            }
            set {
                this.isWindowVisible = value;
                PropertyChanged.Raise(() => this.IsWindowVisible);
            }
        }

        #endregion IPluginWindow

        #region INotifyPropertyChanged

        /// <summary>
        /// Raised through the Raise extension, which takes a property expression so that the name
        /// comes from the lambda.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged

        #region Properties

        /// <summary>
        /// Must be set before any path that calls Stop, StartNavigation, MoveNext, MovePrev,
        /// ReverseRoute, AcceptTarget or CreateMob, because all of them call into it without a null
        /// check.
        /// </summary>
        public NavigationPlugin NavigationPlugin {
            get;
            set;
        }

        /// <summary>
        /// Exposes the imported model for bindings in the XAML.
        /// </summary>
        public NavigationManagerModel Model {
            get {
                return _model;
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged so bindings follow a replaced instance.
        /// </summary>
        public SpeedModel SpeedModel {
            get {
                return _speedModel;
            }
            set {
                _speedModel = value;
                PropertyChanged.Raise(() => this.SpeedModel);
            }
        }

        #region Row Detail Visibility

        /// <summary>
        /// Read straight from the grid, so this value changes only when ShowDetails raises the
        /// notification.
        /// </summary>
        public DataGridRowDetailsVisibilityMode ShowRowDetails {
            get {
                return dataGridRoute.RowDetailsVisibilityMode;
            }
        }

        /// <summary>
        /// Toggles the grid's details mode. VisibleWhenSelected becomes Collapsed. Any other mode,
        /// Visible included, becomes VisibleWhenSelected. The parameter is ignored.
        /// </summary>
        private void ShowDetails(object param) {
            // Change the details visibility to VisibilityWhenSelected or back to Collapsed.
            dataGridRoute.RowDetailsVisibilityMode =
                (dataGridRoute.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected ?
                    DataGridRowDetailsVisibilityMode.Collapsed : DataGridRowDetailsVisibilityMode.VisibleWhenSelected);
            // The grid property is not observable through this class, so the notification is
            // raised by hand.
            PropertyChanged.Raise(() => this.ShowRowDetails);
        }

        #endregion RowDetailsVisibility

        #endregion Properties

        #region Binding

        /// <summary>
        /// Called by MEF once every import has been set, so the commands built here can safely
        /// capture Model and the other imports. Any failure is logged and rethrown, so composition
        /// still fails instead of leaving half-wired controls.
        /// </summary>
        public void OnImportsSatisfied() {
            try {
                // Context Menu
                if (_mapView != null) {
                    // Add new Menu-Items
                    _NavigateMenuItems = new MenuItem() {
                        Header = ATranslator<TH>.Localise("c_navigation"),
                        Icon = new System.Windows.Controls.Image() {
                            Source = new BitmapImage(new Uri("/NavigationPlugin;component/icons/start-navigate_16px.png", UriKind.Relative)),
                            Stretch = System.Windows.Media.Stretch.None
                        }
                    };
                    // Added before its children are attached. The same instance is removed again
                    // in Dispose.
                    _mapView.AddContextMenuItem(_NavigateMenuItems);

                    // Reading StartCommand and GotoPoiCommand here creates them, so the menu and
                    // the ribbon buttons below share the same command instances.
                    _SelectRouteMenuItem = new MenuItem() {
                        Header = ATranslator<TH>.Localise("c_select_route"),
                        ToolTip = ATranslator<TH>.Localise("t_select_route"),
                        Command = this.StartCommand,
                        Icon = new System.Windows.Controls.Image() {
                            Source = new BitmapImage(new Uri("/NavigationPlugin;component/icons/start-route_16px.png", UriKind.Relative)),
                            Stretch = System.Windows.Media.Stretch.None
                        }
                    };
                    _SelectPoiMenuItem = new MenuItem() {
                        Header = ATranslator<TH>.Localise("c_towards_poi"),
                        ToolTip = ATranslator<TH>.Localise("t_towards_poi"),
                        Command = this.GotoPoiCommand,
                        Icon = new System.Windows.Controls.Image() {
                            Source = new BitmapImage(new Uri("/NavigationPlugin;component/icons/start-poi_16px.png", UriKind.Relative)),
                            Stretch = System.Windows.Media.Stretch.None
                        }
                    };
                    // The parent entry only groups these two children and has no command of its
                    // own.
                    _NavigateMenuItems.Items.Add(_SelectRouteMenuItem);
                    _NavigateMenuItems.Items.Add(_SelectPoiMenuItem);
                }

                // Ribbon controls and others
                (MenuControl.GetMenuControl(typeof(StartRouteCommandBtn))
                    .Control as Microsoft.Windows.Controls.Ribbon.RibbonButton).Command = this.StartCommand;
                (MenuControl.GetMenuControl(typeof(GotoPoiCommandBtn))
                    .Control as Microsoft.Windows.Controls.Ribbon.RibbonButton).Command = this.GotoPoiCommand;

                // The cast uses as, so a missing or different control leads to a
                // NullReferenceException. The catch below logs it and rethrows it.
                NextPrevPanel _nextPrevPanel = MenuControl.GetMenuControl(typeof(NextPrevPanel)) as NextPrevPanel;
                _nextPrevPanel.NextBtn.Command = this.NextPointCommand;
                _nextPrevPanel.PrevBtn.Command = this.PrevPointCommand;
                _nextPrevPanel.StopBtn.Command = this.StopCommand;

                // The map visualizer receives the same command instances as the grid and the
                // ribbon, so their CanExecute rules match.
                _mapVisualizer.NavigateToCommand = this.NavigateToWptCommand;
                _mapVisualizer.ReverseRouteCommand = this.ReverseRouteCommand;
                (MenuControl.GetMenuControl(typeof(ZoomToRouteCommandBtn))
                    .Control as Microsoft.Windows.Controls.Ribbon.RibbonButton).Command = this.ZoomToRouteCommand;
                (MenuControl.GetMenuControl(typeof(ReverseRouteCommandBtn))
                    .Control as Microsoft.Windows.Controls.Ribbon.RibbonButton).Command = this.ReverseRouteCommand;

                // The three toggles are bound two-way with PropertyChanged triggers, so each click
                // is written to the plugin properties at once.
                ArrivalActionSettings _arrivalActionSettings = MenuControl.GetMenuControl(typeof(ArrivalActionSettings)) as ArrivalActionSettings;
                _arrivalActionSettings.SoundToggle.SetBinding(
                    System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                        new Binding("IsArrivalNotificationSound") {
                            Source = _properties, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        });
                _arrivalActionSettings.FlashToggle.SetBinding(
                    System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                        new Binding("IsArrivalNotificationVisual") {
                            Source = _properties, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        });
                _arrivalActionSettings.AskToggle.SetBinding(
                    System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                        new Binding("IsArrivalActionAsk") {
                            Source = _properties, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        });
                // Shortcuts
                MoveToNextMessage.MyCommand = this.NextPointCommand;
                // Shortcut messages hold the commands in static members, so the most recently
                // composed window receives the shortcuts.
                MoveToPrevMessage.MyCommand = this.PrevPointCommand;
                MobMessage.MyCommand = this.MobCommand;
            } catch (Exception ex) {
                // A null message is passed, so the logged text comes only from the exception.
                logger.ErrorException(null, ex);
                throw;
            }
        }

        #endregion Binding

        #region Commands

        /// <summary>
        /// Opens the route selection dialog. No CanExecute predicate is given.
        /// </summary>
        public ICommand StartCommand {
            get {
                if (_startCommand == null)
                    _startCommand = new RelayCommand(param => this.SelectRouteDialog());
                return _startCommand;
            }
        }
        /// <summary>
        /// Opens the POI selection dialog. No predicate is given.
        /// </summary>
        public ICommand GotoPoiCommand {
            get {
                if (_gotoPoiCommand == null)
                    _gotoPoiCommand = new RelayCommand(param => this.SelectPoiDialog());
                return _gotoPoiCommand;
            }
        }
        /// <summary>
        /// Enabled only while a current waypoint exists. Executing it stops navigation and clears
        /// both the model and the map.
        /// </summary>
        public ICommand StopCommand {
            get {
                if (_stopCommand == null)
                    _stopCommand = new RelayCommand(param => Clear(),
                        param => Model.CurrentWaypoint != null);
                return _stopCommand;
            }
        }
        /// <summary>
        /// Disabled for POI targets and on the last waypoint. For example, with 5 waypoints, index
        /// 3 enables it and index 4 disables it.
        /// </summary>
        public ICommand NextPointCommand {
            get {
                if (_nextCommand == null)
                    _nextCommand = new RelayCommand(param => this.MoveNext(),
                        param => !Model.IsTowardsPoi && (Model.CurrentWaypointIndex < Model.WaypointCount - 1));
                return _nextCommand;
            }
        }
        /// <summary>
        /// Disabled for POI targets and at index 0.
        /// </summary>
        public ICommand PrevPointCommand {
            get {
                if (_prevCommand == null)
                    _prevCommand = new RelayCommand(param => this.MovePrev(),
                        param => (!Model.IsTowardsPoi && Model.CurrentWaypointIndex > 0));
                return _prevCommand;
            }
        }
        /// <summary>
        /// Needs active route navigation, a selected grid row and at least one waypoint. The
        /// selected row index then becomes the current waypoint.
        /// </summary>
        public ICommand SetGoalCommand {
            get {
                if (_setGoalCommand == null)
                    _setGoalCommand = new RelayCommand(param => this.SetGoal(),
                        param => (
                            this.Model.IsNavigating &&
                            !Model.IsTowardsPoi &&
                            dataGridRoute.SelectedItem != null) &&
                            Model.WaypointCount > 0
                    );
                return _setGoalCommand;
            }
        }
        #region testing...
        /// <summary>
        /// Handed to the map visualizer. The parameter must be a NavigationWaypoint from
        /// Model.Route, because the cast is unchecked.
        /// </summary>
        public ICommand NavigateToWptCommand {
            get {
                if (_navigateToWptCommand == null)
                    _navigateToWptCommand = new RelayCommand(
                        param => this.SetGoal((NavigationWaypoint)param),
                        param => (this.Model.IsNavigating && param != null));
                return _navigateToWptCommand;
            }
        }
        #endregion

        /// <summary>
        /// The parameter is a string that Boolean.Parse must accept, such as "True" or "false". A
        /// non-string parameter throws InvalidCastException.
        /// </summary>
        public ICommand AcceptAlarmCommand {
            get {
                if (_acceptCommand == null)
                    _acceptCommand = new RelayCommand(param => this.AcceptTarget(param),
                        param => { return Model.IsNavigating; });
                return _acceptCommand;
            }
        }
        /// <summary>
        /// Sets IsAlarmRefused, the same effect as refusing in AcceptTarget.
        /// </summary>
        public ICommand MuteAlarmCommand {
            get {
                if (_muteCommand == null)
                    _muteCommand = new RelayCommand(param => this.MuteAlarm());
                return _muteCommand;
            }
        }
        /// <summary>
        /// Enabled while navigating with a grid row selected.
        /// </summary>
        public ICommand CenterAtCommand {
            get {
                if (_centerAtCommand == null)
                    _centerAtCommand = new RelayCommand(param => this.CenterAtSelectedWpt(),
                        param => {   // Can execute?
                            return (Model.IsNavigating && dataGridRoute.SelectedItem != null);
                        }
                    );
                return _centerAtCommand;
            }
        }
        public ICommand ShowDetailsCommand {
            get {
                if (_showDetailsCommand == null)
                    _showDetailsCommand = new RelayCommand(param => this.ShowDetails(param));
                return _showDetailsCommand;
            }
        }
        /// <summary>
        /// Enabled while navigating towards an existing current waypoint. ZoomTo picks between
        /// centring and zooming.
        /// </summary>
        public ICommand ZoomToRouteCommand {
            get {
                if (_zoomToRouteCommand == null)
                    _zoomToRouteCommand = new RelayCommand(param => this.ZoomTo(),
                        param => {
                            return (Model.IsNavigating && _model.CurrentWaypoint != null);
                        }
                    );
                return _zoomToRouteCommand;
            }
        }
        /// <summary>
        /// Applies only to routes that have a current waypoint.
        /// </summary>
        public ICommand ReverseRouteCommand {
            get {
                if (_reverseRouteCommand == null)
                    _reverseRouteCommand = new RelayCommand(param => this.ReverseRoute(),
                        param => {
                            return (!Model.IsTowardsPoi && _model.CurrentWaypoint != null && Model.WaypointCount > 0);
                        }
                    );
                return _reverseRouteCommand;
            }
        }
        /// <summary>
        /// Checks the same conditions as CreateMob: a SpeedModel exists and neither coordinate is
        /// NaN.
        /// </summary>
        public ICommand MobCommand {
            get {
                if (_mobCommand == null)
                    _mobCommand = new RelayCommand(param => this.CreateMob(),
                        param => {
                            return (
                                this.SpeedModel != null &&
                                !double.IsNaN(this.SpeedModel.Latitude) &&
                                !double.IsNaN(this.SpeedModel.Longitude)
                            );
                        }
                    );
                return _mobCommand;
            }
        }

        /// <summary>
        /// Hands the current IsWindowVisible value to the control manager, which decides the
        /// panel's visibility from it.
        /// </summary>
        public ICommand ToggleWindowVisibleCommand {
            get {
                if (this._toggleWindowVisibleCommand == null) {
                    this._toggleWindowVisibleCommand = new RelayCommand(
                        param => {
                            this._controlManager.ChangeWindowVisibility(this, this.IsWindowVisible);
                        }
                    );
                }
                return this._toggleWindowVisibleCommand;
            }
        }
        #endregion

        #region Command Methods

        /// <summary>
        /// Modal route picker, shown centred on the main window. It is preselected with the model's
        /// current route id.
        /// </summary>
        private void SelectRouteDialog() {
            SelectRouteWindow win = new SelectRouteWindow();
            // The finally block closes the dialog even when initialisation or navigation throws.
            try {
                win.Owner = Application.Current.MainWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowInTaskbar = false;
                // Seeds the dialog with the current route id so that it can preselect that route.
                win.SelectedRouteId = Model.SelectedRouteId;

                bool? ok = win.ShowDialog();
                // A negative id counts as no selection, so OK without a chosen route changes
                // nothing.
                if (ok == true && win.SelectedRouteId >= 0) {
                    // Null is passed as the second argument, so the model decides which waypoint
                    // becomes current.
                    Model.InitializeByRouteId(win.SelectedRouteId, null);
                    // A route and a POI target exclude each other in the stored properties, so the
                    // POI id is cleared.
                    this._properties.LastPoiId = null;
                    this._properties.LastRouteId = win.SelectedRouteId;

                    // The visualizer is reloaded after the model has been re-initialised and
                    // before StartNavigation, so the map shows the new route when navigation
                    // starts.
                    _mapVisualizer.Load();
                    this.StartNavigation();
                }
            } finally {
                win.Close();
            }
        }

        /// <summary>
        /// Modal POI picker. It follows the same pattern as SelectRouteDialog but makes a single
        /// waypoint the target.
        /// </summary>
        private void SelectPoiDialog() {
            SelectPoiWindow win = new SelectPoiWindow();
            try {
                win.Owner = Application.Current.MainWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.ShowInTaskbar = false;

                bool? ok = win.ShowDialog();
                // Cancelling, or confirming without a POI, leaves the current navigation
                // untouched.
                if (ok == true && win.CurrentPoi != null) {
                    Model.InitializeByPoi(win.CurrentPoi);
                    this._properties.LastPoiId = win.CurrentPoi.WaypointId;
                    this._properties.LastRouteId = null;
                    // LastWptId is cleared here and written again by StartNavigation once the POI
                    // is current.
                    this._properties.LastWptId = null;

                    _mapVisualizer.Load();
                    this.StartNavigation();
                }
            } finally {
                win.Close();
            }
        }

        /// <summary>
        /// Keeps the loaded route or POI in the model and only leaves navigation mode, so a later
        /// StartNavigation can resume it.
        /// </summary>
        public void Stop() {
            Model.IsNavigating = false;
            towardsInfo.IsExpanded = false;
            routeDetailInfo.IsExpanded = false;

            // Notify plugin that navigation has stopped
            this.NavigationPlugin.SendNavigationStateChange();
        }

        /// <summary>
        /// Stop runs first, so the plugin hears of the stop before the model and the map are
        /// emptied.
        /// </summary>
        public void Clear() {
            this.Stop();
            Model.Clear();
            _mapVisualizer.Clear();
        }

        /// <summary>
        /// The guard repeats NextPointCommand's index check, so a direct call on the last waypoint
        /// does nothing.
        /// </summary>
        private void MoveNext() {
            // Check if we are navigating and the next waypoint is not the route target
            if (Model.CurrentWaypointIndex < Model.WaypointCount - 1) {
                // Closes the alert for the old waypoint before the index moves on.
                this.NavigationPlugin.CloseAlertWindow();   // close alert window if it's shown.
                Model.CurrentWaypointIndex++;
                this.StartNavigation();
            }
        }

        /// <summary>
        /// Same pattern as MoveNext, bounded at index 0.
        /// </summary>
        private void MovePrev() {
            // Check if we are navigating and the current waypoint is not the route start
            if (Model.CurrentWaypointIndex > 0) {
                this.NavigationPlugin.CloseAlertWindow();   // close alert window if it's shown.
                Model.CurrentWaypointIndex--;
                this.StartNavigation();
            }
        }

        /// <summary>
        /// Thin wrapper used by the grid's CenterAtWP handler.
        /// </summary>
        private void CenterAtPoint(ThinkGeo.MapSuite.Core.PointShape pnt) {
            _mapVisualizer.CenterAtPoint(pnt);
        }
        /// <summary>
        /// Relies on CenterAtCommand's predicate for a selected row. The selection must be a
        /// NavigationWaypoint.
        /// </summary>
        private void CenterAtSelectedWpt() {
            ThinkGeo.MapSuite.Core.PointShape pos = (dataGridRoute.SelectedItem as NavigationWaypoint).Position;
            _mapVisualizer.CenterAtPoint(pos);
        }

        /// <summary>
        /// Makes the selected grid row the current waypoint. For example, selecting the third row
        /// sets index 2 and restarts navigation towards it.
        /// </summary>
        private void SetGoal() {
            int idx = dataGridRoute.SelectedIndex;
            Model.CurrentWaypointIndex = idx;

            this.StartNavigation();
        }
        /// <summary>
        /// The index comes from the waypoint's position in Model.Route, so the parameter must be an
        /// element of that list.
        /// </summary>
        private void SetGoal(NavigationWaypoint wpt) {
            int idx = Model.Route.IndexOf(wpt);
            Model.CurrentWaypointIndex = idx;

            this.StartNavigation();
        }

        /// <summary>
        /// The model reverses the route order, and the map is redrawn from it. Navigation is not
        /// restarted, only reported to the plugin.
        /// </summary>
        private void ReverseRoute() {
            Model.ReverseRoute();
            _mapVisualizer.Load();
            this.NavigationPlugin.SendNavigationStateChange();
        }

        /// <summary>
        /// Turns the current GPS position into a new POI target flagged as MOB and starts
        /// navigating back to it.
        /// </summary>
        private void CreateMob() {
            // Check parameters
            if (this.SpeedModel == null) {
                logger.Warn("SpeedModel is null.");
                return;
            }
            // NaN marks an unknown position. Without this check the MOB point would get invalid
            // coordinates.
            if (double.IsNaN(this.SpeedModel.Latitude) || double.IsNaN(this.SpeedModel.Longitude)) {
                logger.Warn("Attempt to create MOB when position is unknown.");
                return;
            }

            // One timestamp is used both for the POI's name suffix and for the plugin event, so
            // the two agree.
            DateTime now = DateTime.Now;
            // Null is passed as the first argument. The POI is named from the localised label plus
            // the short time, for example "- 14:05". Longitude is passed before latitude.
            Model.InitializeByPoi(
                null,
                ATranslator<TH>.Localise("l_mob"),
                "- " + now.ToShortTimeString(),
                this.SpeedModel.Longitude,
                this.SpeedModel.Latitude,
                true //isMob
            );

            // Sent after InitializeByPoi, because it reads the name from Model.TowardsPoi.
            this.NavigationPlugin.SendCreateMOBEvent(
                now, Model.TowardsPoi.Name, this.SpeedModel.Longitude, this.SpeedModel.Latitude);

            _mapVisualizer.Load();
            this.StartNavigation();
            // The MOB navigation display stays shown.
            _controlManager.ChangeWindowVisibility(this, true);
        }

        /// <summary>
        /// A POI target has no route extent, so the map centres on it. Route navigation zooms to
        /// fit the whole route.
        /// </summary>
        private void ZoomTo() {
            if (Model.IsTowardsPoi) {
                _mapVisualizer.CenterAtCurrentWaypoint();
            } else {
                _mapVisualizer.ZoomToRoute();
            }
        }

        /// <summary>
        /// Only records the refusal in the model. Navigation and the current waypoint stay
        /// unchanged.
        /// </summary>
        private void MuteAlarm() {
            this.Model.IsAlarmRefused = true;
        }

        /// <summary>
        /// Handles the arrival prompt. Accepting marks the current waypoint as passed and either
        /// stops navigation or advances to the next waypoint. Refusing only sets IsAlarmRefused.
        /// </summary>
        private void AcceptTarget(object value) {
            Boolean accept = Boolean.Parse((String) value);
            if (accept) {
                // We arrived at our waypoint, return some values to the default (not defined).
                Model.CurrentWaypoint.State = WaypointState.Passed;
                Model.CurrentWaypoint.ArrivalTime = DateTime.Now;   //now
    	    	Model.CurrentWaypoint.Distance = null;
			    Model.CurrentWaypoint.Bearing = null;
			    Model.CurrentWaypoint.BearingIsValid = false;

				// POI targets have a single waypoint, so accepting always ends navigation.
				if (this.Model.IsTowardsPoi) {
                    // Towards POI | AIS | RaceBeacon stop navigation, no further waypoints.
				    this.Stop();
				} else {
					// On the final route waypoint navigation stops instead of running past the
					// end.
					if (this.Model.IsAtRouteEnd) {
                        // Last waypoint in the route is passed, stop the navigation.
                        this.Stop();
					} else {
                        // Set next waypoint
                        Model.CurrentWaypointIndex++;
						// The advance happens in place without StartNavigation, so ClearFront,
						// LastWptId and the expanders are not touched on this path.
						Model.CurrentWaypoint.State = WaypointState.Goal;
					}
				}
                // On the stop paths this is a second notification, because Stop has already sent
                // one.
                this.NavigationPlugin.SendNavigationStateChange();
			} else {
				// Refusal behaves the same as MuteAlarmCommand.
				this.Model.IsAlarmRefused = true;
			}
		}

        /// <summary>
        /// Grid event handler. It centres only when the selected waypoint has a position.
        /// </summary>
        private void CenterAtWP(object sender, RoutedEventArgs e) {
            NavigationWaypoint wp = dataGridRoute.SelectedItem as NavigationWaypoint;
            if (wp.Position != null) {
                CenterAtPoint(wp.Position);
            }
        }

        /// <summary>
        /// Highlighting follows every non-null selection. A cleared selection leaves the last
        /// highlight in place.
        /// </summary>
        private void dataGridRoute_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (dataGridRoute.SelectedItem != null)
                _mapVisualizer.HighligthPoint((dataGridRoute.SelectedItem as NavigationWaypoint).Position);
        }

        #region Start navigation

        /// <summary>
        /// The shared start step after a route, POI, waypoint or MOB change. Nothing happens
        /// without a current waypoint. Order: set the navigating flag, clear the front, mark the
        /// goal, store its id, notify the plugin, expand the panels and show the window.
        /// </summary>
        public void StartNavigation() {
            if (Model.CurrentWaypoint != null) {
                // set the current waypoint's state as goal
                Model.IsNavigating = true;
                // Runs before the goal state is set, so the new current waypoint is marked Goal
                // after the clear.
                Model.ClearFront();
                Model.CurrentWaypoint.State = WaypointState.Goal;
                // Stored so the last target is kept in the shared plugin properties.
                this._properties.LastWptId = Model.CurrentWaypoint.WptId;

                // Notify plugin that navigation has started
                this.NavigationPlugin.SendNavigationStateChange();

                // Expand slider
                towardsInfo.IsExpanded = true;
                // Both expanders are collapsed again by Stop.
                routeDetailInfo.IsExpanded = true;
                
                // Open window
                _controlManager.ChangeWindowVisibility(this, true);
            }
        }
        #endregion Start navigation

        #endregion

        /// <summary>
        /// Plays the arrival notification sound.
        /// </summary>
        public void PlayArrivalNotificationSound() {
            // Plays whichever file the general plugin properties name for arrival notifications,
            // through the shared player instance.
            SoundFilePlayer.Instance.PlayFile(
                APluginProperties<GeneralProperties>.Instance.SoundArrivalNotification
            );
        }
    }

}
