/*
 * A dialog for choosing a point of interest, with itself as its data context. The constructor
 * creates a NavisDAO and loads every POI into HandledPois. Each filter text change replaces
 * HandledPois with a name search. The select button and a double click both set DialogResult to
 * true and hide the window, and unloading disposes the DAO.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELNEVEL.NAVIS.NavisDb;
using WELNEVEL.NAVIS.NavisDb.DataAccess;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    /// <summary>
    /// Interaction logic for SelectPoiWindow.xaml
    /// </summary>
    public partial class SelectPoiWindow : Window, INotifyPropertyChanged
    {
     
        ObservableCollection<Waypoint> _handledPois;
        public ObservableCollection<Waypoint> HandledPois
        {
            get { return _handledPois; }
            set
            {
                _handledPois = value;
                PropertyChanged.Raise(() => HandledPois);
            }
        }

        CollectionViewSource handledPoisCollViewSource;
        /// <summary>
        /// The CollectionViewSource is built on first access from the HandledPois current at that
        /// time.
        /// </summary>
        public ICollectionView HandledPoisCollViewSource
        {
            get
            {
                if (handledPoisCollViewSource == null)
                {
                    handledPoisCollViewSource = new CollectionViewSource ();
                    handledPoisCollViewSource.Source = HandledPois;
                    handledPoisCollViewSource.SortDescriptions.Add(
                            new System.ComponentModel.SortDescription("CreateTime",
                            System.ComponentModel.ListSortDirection.Descending));
                }
                // The view is sorted by CreateTime, newest first.
                return handledPoisCollViewSource.View;
            }
        }

        Waypoint _currentPoi;
        public Waypoint CurrentPoi 
        { 
            get { return _currentPoi; }
            set
            {
                _currentPoi = value;
                PropertyChanged.Raise(() => CurrentPoi);   
            }
        }

        string _searchPoiName;
        public string SearchPoiName
        {
            get { return _searchPoiName; }
            set
            {
                _searchPoiName = value;
                PropertyChanged.Raise(()=>SearchPoiName);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        NavisDAO _dao;
        public SelectPoiWindow()
        {
            
            InitializeComponent();
            this.DataContext = this;
            _dao = new NavisDAO();
            FindByName(string.Empty);
        }

        /// <summary>
        /// A null or empty name lists all POIs; any other text searches shared waypoints by that
        /// name.
        /// </summary>
        private void FindByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                HandledPois = new ObservableCollection<Waypoint>(_dao.GetPois());
            }
            else
            {
                HandledPois = new ObservableCollection<Waypoint>(_dao.GetSharedWaypointsByName(name));
            }
        }

        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Marking the event handled stops it from bubbling further, and the list is rebuilt
            // from the bound SearchPoiName.
            e.Handled = true;
            FindByName(SearchPoiName);
        }

        private void selectBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Hide();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
            this.Hide();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The DAO is set to null after disposal so the disposed instance cannot be used again.
            _dao.Dispose();
            _dao = null;
        }

    }
}
