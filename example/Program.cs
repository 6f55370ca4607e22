// The shortest host program for the navigation plug-in: it does the host application's part with
// the stand-ins from stubs/. It seeds the in-memory database, composes the plug-in with MEF, places
// its menu controls, loads and saves its settings and replays GPS fixes from gps.csv.
namespace WELNEVEL.NAVIS.Example
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Ribbon;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using WELNEVEL.Framework.Rawe.Core;
    using WELNEVEL.NAVIS.Commons;
    using WELNEVEL.NAVIS.HostStandIn;
    using WELNEVEL.NAVIS.NavisDb;
    using WELNEVEL.NAVIS.NavisDb.DataAccess;
    using WELNEVEL.NAVIS.Plugins.NavigationPlugin;
    using EventManager = WELNEVEL.Framework.Rawe.Core.EventManager;

    public static class Program
    {
        /// <summary>
        /// The event name under which each replayed fix is raised; the EventManager hands it to
        /// every plug-in registered for this name.
        /// </summary>
        private const string GPS_POSITION = "cz.welnevel.navis.plugins.gps:position";

        [STAThread]
        public static void Main()
        {
            // Closing the window ends app.Run and raises Exit, where the settings are saved and
            // the container is disposed.
            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            // Seeding runs before any part is composed, so the route and the POI are in the
            // database from the start.
            Seed();

            // The catalog offers the plug-in assembly's parts plus the three host types they
            // import, such as the EventManager that SinglePlugin imports.
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(NavigationPlugin).Assembly),
                new TypeCatalog(typeof(MapView), typeof(ControlManager), typeof(EventManager))));
            // The value is dropped; asking for it makes MEF create the plug-in and satisfy its
            // imports before the layout requests the other parts.
            container.GetExportedValue<NavigationPlugin>();
            var window = new Window { Title = "Navigation", Width = 1000, Height = 700, Content = Layout(container) };
            BindShortcuts(window);
            APluginProperties<GeneralProperties>.Instance.SoundArrivalNotification =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media", "tada.wav");

            string settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");
            // NavigationPluginProperties is a shared part, so this is the same object that the
            // plug-in's parts receive and change, and Save on exit writes their last values.
            var properties = container.GetExportedValue<NavigationPluginProperties>();
            properties.Load(settingsFile);
            app.Exit += (sender, e) =>
            {
                // Save comes before Dispose because disposing the container also disposes the
                // parts it created.
                properties.Save(settingsFile);
                container.Dispose();
            };

            // ReadAllLines runs at this point, so gps.csv has to sit next to the executable before
            // the window opens; the timer only ticks once app.Run starts the dispatcher.
            ReplayGps(container.GetExportedValue<EventManager>(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gps.csv"));
            app.Run(window);
        }

        /// <summary>One route of four waypoints and one POI.</summary>
        private static void Seed()
        {
            var context = new NavisDAO().Context;
            // X is longitude and Y is latitude, both in degrees.
            var route = new Route { RouteId = 1, Name = "Harbour tour", Description = "Out of the harbour and east", Length = 1100, CreateTime = DateTime.Now };
            route.Waypoints.Add(new Waypoint { WaypointId = 1, Name = "Quay", X = 10.1500, Y = 54.3490 });
            route.Waypoints.Add(new Waypoint { WaypointId = 2, Name = "Pier head", X = 10.1505, Y = 54.3510 });
            route.Waypoints.Add(new Waypoint { WaypointId = 3, Name = "Buoy", X = 10.1510, Y = 54.3520, Description = "Green buoy" });
            route.Waypoints.Add(new Waypoint { WaypointId = 4, Name = "Anchorage", X = 10.1540, Y = 54.3525 });
            context.Routes.Add(route);
            // The POI is a free waypoint in the Waypoints table and belongs to no route.
            context.Waypoints.Add(new Waypoint { WaypointId = 10, Name = "Fuel dock", X = 10.1480, Y = 54.3500, CreateTime = DateTime.Now });
        }

        /// <summary>
        /// The ribbon and toolbar with the plug-in's menu controls, the map's overlay canvas and the
        /// navigation window, which the control manager shows and hides.
        /// </summary>
        private static UIElement Layout(CompositionContainer container)
        {
            var ribbon = new Ribbon();
            var toolbar = new ToolBar();
            // Every concrete MenuControl subclass in the plug-in assembly, one cached instance per
            // type, placed in ascending Registration.Index order across the toolbar and all
            // groups.
            var menuControls = typeof(NavigationPlugin).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(MenuControl)) && !t.IsAbstract)
                .Select(MenuControl.GetMenuControl)
                .OrderBy(c => c.Registration.Index);
            foreach (var menuControl in menuControls)
            {
                // Imports must be satisfied before the first read of Control, which builds the
                // control once and keeps it.
                container.SatisfyImportsOnce(menuControl);
                // Every registration that is not Toolbar goes to the ribbon group named by its
                // Path, which is created on first use.
                if (menuControl.Registration.MenuType == MenuControlType.Toolbar)
                    toolbar.Items.Add(menuControl.Control);
                else
                    RibbonGroup(ribbon, menuControl.Registration.Path).Items.Add(menuControl.Control);
            }

            var navigationWindow = container.GetExportedValue<NavigationManagerWindow>();
            navigationWindow.Width = 450;
            // The window starts shown or collapsed as its own IsWindowVisible says.
            navigationWindow.Visibility = navigationWindow.IsWindowVisible ? Visibility.Visible : Visibility.Collapsed;
            var map = container.GetExportedValue<IMapView>().GraphicsOverlay.OverlayCanvas;
            map.Background = Brushes.LightBlue;

            var layout = new DockPanel();
            // Both go to the top; adding the ribbon first puts it above the toolbar.
            DockPanel.SetDock(ribbon, Dock.Top);
            DockPanel.SetDock(toolbar, Dock.Top);
            DockPanel.SetDock(navigationWindow, Dock.Right);
            layout.Children.Add(ribbon);
            layout.Children.Add(toolbar);
            layout.Children.Add(navigationWindow);
            // The canvas is added last, so with DockPanel's default LastChildFill it takes all the
            // space left by the ribbon, toolbar and window.
            layout.Children.Add(map);
            return layout;
        }

        /// <summary>Binds the plug-in's shortcuts to keys: F7 previous, F8 next waypoint, Ctrl+M man overboard.</summary>
        private static void BindShortcuts(Window window)
        {
            // Keys are looked up by ShortcutMessage.Name, so every concrete shortcut in the
            // plug-in needs an entry here, or the indexer throws KeyNotFoundException.
            var keys = new Dictionary<string, KeyGesture>
            {
                { "NAVI_MGR_MOVETOPREV_EVENT", new KeyGesture(Key.F7) },
                { "NAVI_MGR_MOVETONEXT_EVENT", new KeyGesture(Key.F8) },
                { "NAVI_MGR_MOB_EVENT", new KeyGesture(Key.M, ModifierKeys.Control) },
            };
            // Activator.CreateInstance needs each shortcut type to have a public parameterless
            // constructor.
            var shortcuts = typeof(NavigationPlugin).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(ShortcutMessage)) && !t.IsAbstract)
                .Select(t => (ShortcutMessage)Activator.CreateInstance(t));
            foreach (var shortcut in shortcuts)
                window.InputBindings.Add(new KeyBinding(shortcut.Command, keys[shortcut.Name]));
        }

        /// <summary>The ribbon group that a path such as "SailingTab/NavigationGroup" names.</summary>
        private static RibbonGroup RibbonGroup(Ribbon ribbon, string path)
        {
            // A path must hold at least one slash, or names[1] throws; segments after the second
            // are ignored. "SailingTab/NavigationGroup" gives the tab SailingTab and the group
            // NavigationGroup.
            string[] names = path.Split('/');
            // object.Equals compares the string headers by value, so controls that name the same
            // tab or group share one.
            var tab = ribbon.Items.OfType<RibbonTab>().FirstOrDefault(t => Equals(t.Header, names[0]));
            if (tab == null)
                ribbon.Items.Add(tab = new RibbonTab { Header = names[0] });
            var group = tab.Items.OfType<RibbonGroup>().FirstOrDefault(g => Equals(g.Header, names[1]));
            if (group == null)
                tab.Items.Add(group = new RibbonGroup { Header = names[1] });
            return group;
        }

        /// <summary>Raises one GPS position event a second, as the GPS plug-in would, starting over at the end.</summary>
        private static void ReplayGps(EventManager eventManager, string file)
        {
            // The first line is a header and each row is fix, course, speed, latitude and
            // longitude; the file needs at least one row for the ticks to index into.
            var fixes = File.ReadAllLines(file).Skip(1).Select(line => line.Split(',')).ToList();
            int next = 0;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (sender, e) =>
            {
                string[] fix = fixes[next];
                // With three rows, next runs 0, 1, 2, 0 and so on, which restarts the replay.
                next = (next + 1) % fixes.Count;
                var evt = new PluginEvent(GPS_POSITION);
                evt.Data.Add("fix", bool.Parse(fix[0]));
                // Numbers parse with the invariant culture, so decimals use a point whatever the
                // system locale, which keeps them apart from the comma separator.
                evt.Data.Add("course", double.Parse(fix[1], CultureInfo.InvariantCulture));
                evt.Data.Add("speed", double.Parse(fix[2], CultureInfo.InvariantCulture));
                evt.Data.Add("latitude", double.Parse(fix[3], CultureInfo.InvariantCulture));
                evt.Data.Add("longitude", double.Parse(fix[4], CultureInfo.InvariantCulture));
                // A DispatcherTimer ticks on the UI thread and RaiseEvent calls handlers on the
                // raising thread, so plug-ins get each fix on the UI thread; sender is null
                // because no plug-in raised it.
                eventManager.RaiseEvent(null, evt);
            };
            timer.Start();
        }
    }
}
