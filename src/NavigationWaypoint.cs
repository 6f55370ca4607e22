/*
 * Holds one waypoint of a navigation route as an object that can be data-bound. Each setter stores
 * its value and raises PropertyChanged for itself and for any computed property that depends on
 * it, such as FullName, Eta or StateDescription. SetPosition fills the three position forms from
 * one X, Y pair. The text properties take their fallback and state labels from ATranslator<TH>.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using WELNEVEL.MapSuiteEx.ProjectionExtensions;
using WELNEVEL.SystemEx;
using WELNEVEL.SystemEx.Localization;
using ThinkGeo.MapSuite.Core;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    public class NavigationWaypoint : INotifyPropertyChanged
    {
        private string _name;
        private string _description;
        private TimeSpan? _ttg;
        private DateTime? _arrival;
        private int? _distance;
        private double? _bearing;
        private WaypointState _state;
        private bool _bearingIsValid;
        private bool _isFirst;
        private bool _isLast;

        public NavigationWaypoint()
        {
            // Each new instance gets a fresh GUID string, but the setter is public, so callers can
            // replace it.
            Guid = System.Guid.NewGuid().ToString();
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); OnPropertyChanged("FullName"); }
        }

        public int WptId { get; set; }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        public string Description
        {
            // A null description reads as the localised c_no_description text, but FullName uses
            // the raw field, so there a null description formats as an empty string.
            get { return _description ?? ATranslator<TH>.Localise("c_no_description"); }
            set { _description = value; OnPropertyChanged("Description"); OnPropertyChanged("FullName"); }
        }

        public string FullName
        {
            get { return string.Format("{0} {1}", _name, _description); }
        }

        public bool IsMOB { get; set; }

        public PointShape Position { get; private set; }

        public Coordinate Coord { get; private set; }

        public PointShape PositionProjected { get; private set; }

        /// <summary>
        /// Computed from the current clock on every read, so with a Ttg of 30 minutes the result
        /// moves forward as time passes. A null Ttg gives a null Eta through lifted addition. The
        /// change notice fires only when Ttg is set.
        /// </summary>
        public DateTime? Eta { get { return DateTime.Now + _ttg; } }

        public TimeSpan? Ttg { get { return _ttg; } set { _ttg = value; OnPropertyChanged("Ttg"); OnPropertyChanged("Eta"); } }

        public int? Distance { get { return _distance; } set { _distance = value; OnPropertyChanged("Distance"); } }

        public double? Bearing { get { return _bearing; } set { _bearing = value; OnPropertyChanged("Bearing"); } }

        public bool BearingIsValid { get { return _bearingIsValid; } set { _bearingIsValid = value; OnPropertyChanged("BearingIsValid"); } }

        public int SRS { get; set; }

        public WaypointState State
        {
            get { return _state; }
            set { _state = value; OnPropertyChanged("State"); OnPropertyChanged("StateDescription"); }
        }

        /// <summary>
        /// The lookup key is the enum member's name prefixed with NAVI_STATE_.
        /// </summary>
        public string StateDescription { get { return ATranslator<TH>.Localise("NAVI_STATE_" + _state.ToString()); } }

        public DateTime? ArrivalTime { get { return _arrival; } set { _arrival = value; OnPropertyChanged("ArrivalTime"); } }


        public bool IsFirst { get { return _isFirst; } set { _isFirst = value; OnPropertyChanged("IsFirst"); } }

        public bool IsLast { get { return _isLast; } set { _isLast = value; OnPropertyChanged("IsLast"); } }

        public string Guid { get; set; }


        public void SetPosition(double X, double Y)
        {
            PositionProjected = new PointShape(X, Y);
            // Only the projected copy is reprojected; Coord and Position keep the raw X, Y.
            PositionProjected.ProjectMe(4326, 900913);
            OnPropertyChanged("PositionProjected");
            Coord = new Coordinate(X, Y);
            Position = new PointShape(X, Y);
            OnPropertyChanged("Position");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected virtual void OnPropertyChanged(System.Reflection.MethodBase methodBase)
        {
            // Drops a four-character accessor prefix, so set_Name becomes Name; a method name
            // shorter than four characters throws.
            OnPropertyChanged(methodBase.Name.Substring(4));
        }
    }
}
