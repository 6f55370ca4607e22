/*
 * Keeps a small in-memory set of map features that code replaces as a whole while the map may be
 * drawing it. Each edit method takes the instance lock, opens the layer if needed, starts a
 * transaction unless one is already running, clears the features, adds the new ones, commits, and
 * then closes the layer. Drawing takes the same lock, so a draw cannot overlap one of these edits.
 * The two subclasses only set up styles and zoom range.
 */
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    /// <summary>
	/// base vrstva pre ostatne highlight layery. Synchronizuje ich.
	/// </summary>
	internal class HighlightFeatureLayer : InMemoryFeatureLayer
	{
		/// <summary>
		/// The lock belongs to each instance, so drawing and editing of one layer are serialized
		/// while separate layers do not block each other.
		/// </summary>
		volatile object _locker = new object();
		
		# region [ C-tor ]
		public HighlightFeatureLayer()
		{
			IsVisible = true;
		}
		# endregion
		
		protected override void DrawCore(
			GeoCanvas canvas,
			Collection<SimpleCandidate> labelsInAllLayers)
		{
			lock (_locker)
			{
				base.DrawCore(canvas, labelsInAllLayers);
			}
		}
		
		/// <summary>
		/// Example: three waypoints give three point features plus one feature keyed "Line" whose
		/// line runs through all three positions, four features in all; an empty route leaves the
		/// layer empty.
		/// </summary>
		internal void AddRoute(ObservableCollection<NavigationWaypoint> route)
		{
			lock (_locker)
			{
				try
				{
					if (!IsOpen) Open();
					
					if (!FeatureSource.IsInTransaction)
						FeatureSource.BeginTransaction();
					InternalFeatures.Clear();
					
					LineShape ls = new LineShape();
					
					foreach (NavigationWaypoint wp in route)
					{
						Feature ft = new Feature(wp.Position);
						
						ls.Vertices.Add(new Vertex(wp.Position));
						InternalFeatures.Add(ft);
					}
					if(ls.Vertices.Count > 0)
					{
						InternalFeatures.Add("Line",new Feature(ls));
					}
					
					FeatureSource.CommitTransaction();
				}
				finally
				{
					// Runs even when an edit throws, so the layer is not left open between edits.
					Close();
				}
			}
		}
		
		internal void AddPoint(PointShape pnt)
		{
			lock (_locker)
			{
				try
				{
					if (!IsOpen) Open();
					if (!FeatureSource.IsInTransaction)
						FeatureSource.BeginTransaction();
					InternalFeatures.Clear();
					
					InternalFeatures.Add(new Feature(pnt));
					FeatureSource.CommitTransaction();
				}
				finally
				{
					Close();
				}
			}
		}
		
		internal void Clear()
		{
			lock (_locker)
			{
				try
				{
					if (!IsOpen) Open();
					if (!FeatureSource.IsInTransaction)
						FeatureSource.BeginTransaction();
					InternalFeatures.Clear();
					
					FeatureSource.CommitTransaction();
				}
				finally
				{
					Close();
				}
			}
		}
	}

    internal class RouteFeatureLayer : HighlightFeatureLayer
    {
        public RouteFeatureLayer()
        {
            PointStyle highlightWpStyle = new PointStyle(PointSymbolType.Circle,
                    new GeoSolidBrush(GeoColor.FromArgb(200, GeoColor.StandardColors.OrangeRed)), 10);
            LineStyle _rLine = new LineStyle(
                new GeoPen(GeoColor.FromArgb(200, GeoColor.StandardColors.OrangeRed), 4f));

            // Both styles apply from level 1 through level 20, and alpha 200 of 255 makes the
            // route and its points partly transparent.
            ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_rLine);
            ZoomLevelSet.ZoomLevel01.CustomStyles.Add(highlightWpStyle);
            ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
        }
    }

    internal class WpFeatureLayer : HighlightFeatureLayer
    {
        public WpFeatureLayer()
        {
            PointStyle highlightWpStyle = new PointStyle(PointSymbolType.Circle,
                    new GeoSolidBrush(GeoColor.FromArgb(200, GeoColor.StandardColors.Purple)), 14);
            ZoomLevelSet.ZoomLevel01.CustomStyles.Add(highlightWpStyle);
            ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
        }
    }
}
