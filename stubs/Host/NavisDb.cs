// Stand-in for the host's database library (WELNEVEL.NAVIS.NavisDb): the host's routes and
// waypoints held in memory, seeded by whoever starts the host, and queried for real.
namespace WELNEVEL.NAVIS.NavisDb
{
    using System;
    using System.Collections.Generic;

    public enum WaypointTypeEnum
    {
        Waypoint,
        MOB
    }

    public class Waypoint
    {
        public int WaypointId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>Longitude in degrees.</summary>
        public double X { get; set; }
        /// <summary>Latitude in degrees.</summary>
        public double Y { get; set; }
        /// <summary>Length of the leg that ends here, in metres.</summary>
        public int? Distance { get; set; }
        public double? Bearing { get; set; }
        public WaypointTypeEnum WaypointType { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public class Route
    {
        public Route()
        {
            Waypoints = new List<Waypoint>();
        }

        public int RouteId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public double Length { get; set; }
        public List<Waypoint> Waypoints { get; private set; }
        public DateTime CreateTime { get; set; }
    }

    /// <summary>The data held in memory: routes, and the points (POIs) that stand on their own.</summary>
    public class NavisContext
    {
        internal static readonly NavisContext Current = new NavisContext();

        private NavisContext()
        {
            Routes = new List<Route>();
            Waypoints = new List<Waypoint>();
        }

        public List<Route> Routes { get; private set; }
        public List<Waypoint> Waypoints { get; private set; }
    }
}

namespace WELNEVEL.NAVIS.NavisDb.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class NavisDAO : IDisposable
    {
        public NavisContext Context
        {
            get { return NavisContext.Current; }
        }

        /// <summary>A point on its own or in a route; null when no point has the id.</summary>
        public Waypoint FindWaypointById(int id)
        {
            return Context.Waypoints.Concat(Context.Routes.SelectMany(r => r.Waypoints))
                .FirstOrDefault(w => w.WaypointId == id);
        }

        public Route FindRouteById(int id)
        {
            return Context.Routes.FirstOrDefault(r => r.RouteId == id);
        }

        public List<Waypoint> GetPois()
        {
            return Context.Waypoints.ToList();
        }

        public List<Waypoint> GetSharedWaypointsByName(string name)
        {
            return Context.Waypoints.Where(w => Contains(w.Name, name)).ToList();
        }

        public List<Route> GetRoutesByName(string name)
        {
            return Context.Routes.Where(r => Contains(r.Name, name)).ToList();
        }

        public void Dispose()
        {
        }

        private static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
