/*
 * Checks both the model's own state and the ids it writes into the settings part. A static
 * constructor seeds the database once for all tests. It adds route 1, where B lies 0.01° north of
 * A and C lies 0.02° east of B, and a POI 100 that lies 0.01° north of B. Each test builds its own
 * container, so the settings start at their defaults. The tests cover loading by route and POI id,
 * man overboard, reversing, moving the current waypoint, clearing, and the localised texts.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using WELNEVEL.NAVIS.HostStandIn;
using WELNEVEL.NAVIS.NavisDb;
using WELNEVEL.NAVIS.NavisDb.DataAccess;
using WELNEVEL.SystemEx;
using Xunit;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin.Tests
{
    /// <summary>
    /// The model as MEF composes it with the plugin settings and the host's map view, over the
    /// host's in-memory database. IsNavigating is never set while a route or an ordinary POI is
    /// loaded: the arrival check would then wait on the map's dispatcher, which never runs here.
    /// </summary>
    public class NavigationManagerModelTests
    {
        // One hundredth of a degree of latitude on the great circle, in whole metres.
        private const int HundredthOfDegree = 1111;

        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test gets a fresh
        /// container and with it fresh settings.
        /// </summary>
        private readonly CompositionContainer _container = new CompositionContainer(new TypeCatalog(
            typeof(NavigationManagerModel), typeof(NavigationPluginProperties), typeof(MapView)));

        /// <summary>
        /// Static, so the route and the POI are added only once however many tests run; no test
        /// changes the database.
        /// </summary>
        static NavigationManagerModelTests()
        {
            var route = new Route { RouteId = 1, Name = "Coast", Description = "Along the coast", Length = 3000 };
            route.Waypoints.Add(new Waypoint { WaypointId = 11, Name = "A", X = 14.0, Y = 50.0 });
            route.Waypoints.Add(new Waypoint { WaypointId = 12, Name = "B", X = 14.0, Y = 50.01, Distance = 9999, Bearing = 123 });
            route.Waypoints.Add(new Waypoint { WaypointId = 13, Name = "C", X = 14.02, Y = 50.01 });
            var context = new NavisDAO().Context;
            context.Routes.Add(route);
            context.Waypoints.Add(new Waypoint { WaypointId = 100, Name = "Harbour", X = 14.0, Y = 50.02 });
        }

        private NavigationManagerModel Model
        {
            // Each read asks the container again; assertions made across several reads rely on it
            // handing back the same model instance.
            get { return _container.GetExportedValue<NavigationManagerModel>(); }
        }

        private NavigationPluginProperties Properties
        {
            get { return _container.GetExportedValue<NavigationPluginProperties>(); }
        }

        [Fact]
        public void ActivatingARouteByIdLoadsItsLegsAndStoresItsIds()
        {
            // The second argument, 12, makes waypoint B the current one.
            Assert.True(Model.InitializeByRouteId(1, 12));

            Assert.Equal("Coast", Model.RouteName);
            Assert.Equal(new[] { "A", "B", "C" }, Model.Route.Select(w => w.Name));
            // The leg A-B runs due north; its stored distance and bearing are replaced.
            Assert.Equal(0.0, Model.Route[1].Bearing.Value, 6);
            // The stored values of B (9999 m, 123°) are replaced by values computed from the
            // coordinates.
            Assert.Equal(HundredthOfDegree, Model.Route[1].Distance);
            Assert.Equal("B", Model.CurrentWaypoint.Name);
            Assert.Equal(1, Properties.LastRouteId);
            Assert.Equal(12, Properties.LastWptId);
        }

        [Fact]
        public void AMissingRouteIdLeavesTheCurrentRouteInPlace()
        {
            Model.InitializeByRouteId(1, null);

            Assert.False(Model.InitializeByRouteId(999, null));
            // A null route id fails even when a waypoint id is given.
            Assert.False(Model.InitializeByRouteId(null, 12));

            Assert.Equal("Coast", Model.RouteName);
            Assert.Equal(3, Model.Route.Count);
        }

        [Fact]
        public void ActivatingAPoiByIdRoutesFromTheFixToThePoi()
        {
            Model.SetGpsCurrentPosition(new Coordinate(14.0, 50.0), 900913);

            Assert.True(Model.InitializeByPoi(100));

            Assert.True(Model.IsTowardsPoi);
            // The route is the fix followed by the POI: Route[0] carries the fix's latitude, and
            // Route[1] is the TowardsPoi object itself.
            Assert.Equal(2, Model.Route.Count);
            Assert.Equal(50.0, Model.Route[0].Coord.Latitude);
            Assert.Same(Model.TowardsPoi, Model.Route[1]);
            Assert.Equal("Harbour", Model.CurrentWaypoint.Name);
            Assert.Equal(100, Properties.LastPoiId);
        }

        [Fact]
        public void AnUnknownPoiIdClearsNavigation()
        {
            Model.InitializeByRouteId(1, null);

            Assert.False(Model.InitializeByPoi(999));

            Assert.Empty(Model.Route);
            // The failed POI load also clears the route id stored by the earlier route load.
            Assert.Null(Properties.LastRouteId);
        }

        [Fact]
        public void ManOverboardSteersBackToThePointFromEachFix()
        {
            Model.SetGpsCurrentPosition(new Coordinate(14.0, 50.0), 900913);
            // The man-overboard point lies 0.01° north of the fix, and it sets no route.
            Model.InitializeByPoi(null, "MOB", "- 12:00", 14.0, 50.01, true);
            Assert.Empty(Model.Route);
            Assert.True(Model.IsMob);

            // The fix taken before navigating is kept for the first calculation.
            Model.IsNavigating = true;
            Model.SetGpsSpeedCourse(4.0, 90.0);

            NavigationWaypoint mob = Model.CurrentWaypoint;
            Assert.Equal(HundredthOfDegree, mob.Distance);
            Assert.Equal(0.0, mob.Bearing.Value, 6);
            // 4 knots are 2.058 m/s.
            Assert.Equal(TimeSpan.FromSeconds((int)(HundredthOfDegree / (4.0 * 1852 / 3600))), mob.Ttg);
            // With only the man-overboard point ahead, the distance to go equals its single
            // distance.
            Assert.Equal(HundredthOfDegree, Model.DistanceToGo);
        }

        [Fact]
        public void ReversingARouteStartsFromItsNewFirstWaypoint()
        {
            // Waypoint C (id 13) is current before the reversal and stays current as the new first
            // waypoint.
            Model.InitializeByRouteId(1, 13);

            Model.ReverseRoute();

            Assert.Equal(new[] { "C", "B", "A" }, Model.Route.Select(w => w.Name));
            Assert.Equal("C", Model.CurrentWaypoint.Name);
            Assert.True(Model.Route[0].IsFirst);
            Assert.True(Model.Route[2].IsLast);
            Assert.False(Model.Route[2].IsFirst);
        }

        [Fact]
        public void MovingTheCurrentWaypointMarksTheOnesBehindIt()
        {
            Model.InitializeByRouteId(1, null);
            Model.Route[0].State = WaypointState.Passed;

            Model.CurrentWaypointIndex = 2;
            Model.ClearFront();
            // Index 3 is past the last position of three waypoints, and the assertions show that
            // it leaves the index at 2.
            Model.CurrentWaypointIndex = 3;

            Assert.Equal(2, Model.CurrentWaypointIndex);
            Assert.True(Model.IsAtRouteEnd);
            // A keeps the Passed state set above, B is Omitted after being skipped by the jump to
            // 2, and C is still Ahead.
            Assert.Equal(new[] { WaypointState.Passed, WaypointState.Omitted, WaypointState.Ahead },
                Model.Route.Select(w => w.State).ToArray());
            Assert.True(Model.Route[0].IsFirst);
            Assert.True(Model.Route[2].IsLast);
        }

        [Fact]
        public void ClearEmptiesTheRouteAndForgetsTheStoredIds()
        {
            Model.InitializeByRouteId(1, 12);

            Model.Clear();

            Assert.Empty(Model.Route);
            Assert.Null(Model.CurrentWaypoint);
            Assert.Null(Properties.LastRouteId);
            Assert.Null(Properties.LastWptId);
            Assert.Null(Properties.LastPoiId);
        }

        [Fact]
        public void TextsComeFromTheResources()
        {
            Assert.Equal("Navigation", TH.Localise(TH.TITLE));

            Model.InitializeByRouteId(1, 12);

            // B sits at index 1, and the text shows it as the second waypoint of three.
            Assert.Equal("Waypoint 2 of 3 (Coast)", Model.CurrentWaypointIndexFormated);
            Assert.Equal("Ahead", Model.Route[0].StateDescription);
        }
    }
}
