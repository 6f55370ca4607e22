/*
 * Holds the navigation plug-in's settings as one MEF part that the container shares. It has four
 * arrival switches, all on by default, and the ids of the last route, waypoint and POI, which are
 * null when there is none. The host fills it from a file with the inherited Load and writes it
 * back with Save. Each setter stores the new value and then calls PropertyChanged.Raise with a
 * lambda that names the property.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using WELNEVEL.NAVIS.Commons;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    /// <summary>
    /// The plugin's settings: the arrival actions and the last navigated route, waypoint or POI,
    /// which are resumed when the host raises Updated after loading the saved values.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NavigationPluginProperties : APluginProperties<NavigationPluginProperties>, INotifyPropertyChanged
    {
        /// <summary>
        /// The arrival switches start as true, so the arrival actions and both notifications are on
        /// until saved settings say otherwise.
        /// </summary>
        private bool _isArrivalActionActive = true;
        private bool _isArrivalActionAsk = true;
        private bool _isArrivalNotificationSound = true;
        private bool _isArrivalNotificationVisual = true;
        /// <summary>
        /// Null means nothing to resume; the model sets all three back to null when navigation is
        /// cleared.
        /// </summary>
        private int? _lastPoiId;
        private int? _lastRouteId;
        private int? _lastWptId;

        public bool IsArrivalActionActive
        {
            get { return _isArrivalActionActive; }
            // There is no equality check, so every assignment calls Raise, even one that sets the
            // same value again.
            set
            {
                _isArrivalActionActive = value;
                PropertyChanged.Raise(() => IsArrivalActionActive);
            }
        }

        public bool IsArrivalActionAsk
        {
            get { return _isArrivalActionAsk; }
            set
            {
                _isArrivalActionAsk = value;
                PropertyChanged.Raise(() => IsArrivalActionAsk);
            }
        }

        public bool IsArrivalNotificationSound
        {
            get { return _isArrivalNotificationSound; }
            set
            {
                _isArrivalNotificationSound = value;
                PropertyChanged.Raise(() => IsArrivalNotificationSound);
            }
        }

        public bool IsArrivalNotificationVisual
        {
            get { return _isArrivalNotificationVisual; }
            set
            {
                _isArrivalNotificationVisual = value;
                PropertyChanged.Raise(() => IsArrivalNotificationVisual);
            }
        }

        public int? LastPoiId
        {
            get { return _lastPoiId; }
            set
            {
                _lastPoiId = value;
                PropertyChanged.Raise(() => LastPoiId);
            }
        }

        public int? LastRouteId
        {
            get { return _lastRouteId; }
            set
            {
                _lastRouteId = value;
                PropertyChanged.Raise(() => LastRouteId);
            }
        }

        public int? LastWptId
        {
            get { return _lastWptId; }
            set
            {
                _lastWptId = value;
                PropertyChanged.Raise(() => LastWptId);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
