/*
 * Defines four waypoint states and a bindable model of speed, course, position and an error flag,
 * where each setter stores its value and raises PropertyChanged for that property.
 */
using System.ComponentModel;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    public enum WaypointState
    {
        Ahead,
        Goal,
        Passed,
        Omitted
    }

	public class SpeedModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Speed and course start as NaN while position starts at 0; NaN equals nothing, itself
		/// included, so test it with double.IsNaN.
		/// </summary>
		private double _speed = double.NaN;
		private double _course = double.NaN;
		private double _latitude;
		private double _longitude;
		private double _altitude;
		private bool _error;
		
		public double Speed
		{
			get
			{
				return _speed;
			}
			set
			{
				_speed = value;
				// Raised on every set, even when the value is unchanged.
				PropertyChanged.Raise(() => Speed);
			}
		}
		
		public double Course
		{
			get
			{
				return _course;
			}
			set
			{
				_course = value;
				PropertyChanged.Raise(() => Course);
			}
		}
		
		public double Latitude
		{
			get
			{
				return _latitude;
			}
			set
			{
				_latitude = value;
				PropertyChanged.Raise(() => Latitude);
			}
		}
		
		public double Longitude
		{
			get
			{
				return _longitude;
			}
			set
			{
				_longitude = value;
				PropertyChanged.Raise(() => Longitude);
			}
		}
		
		public double Altitude
		{
			get
			{
				return _altitude;
			}
			set
			{
				_altitude = value;
				PropertyChanged.Raise(() => Altitude);
			}
		}
		
		public bool Error
		{
			get
			{
				return _error;
			}
			set
			{
				_error = value;
				PropertyChanged.Raise(() => Error);
			}
		}

		#region event PropertyChangedEventHandler PropertyChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
