/*
 * Dialog that lists routes from the database and lets the user pick one. The constructor makes the
 * window its own binding source, opens a DAO and loads all routes. Typing in the filter box
 * reloads the list by name, and the select button or a double click sets DialogResult, records the
 * chosen id and hides the window. The DAO is disposed when the window unloads.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using WELNEVEL.NAVIS.NavisDb;
using WELNEVEL.NAVIS.NavisDb.DataAccess;

namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
	/// <summary>
	/// Interaction logic for SelectRouteWindow.xaml
	/// </summary>
	public partial class SelectRouteWindow : INotifyPropertyChanged
	{
	    private ObservableCollection<Route> _handledRoutes;
	    private CollectionViewSource handledRoutesCollViewSource;
	    /// <summary>
	    /// Created in the constructor, then disposed and set to null in Window_Unloaded, so every
	    /// lookup has to happen between those two points.
	    /// </summary>
	    private NavisDAO _dao;

		public ObservableCollection<Route> HandledRoutes
	    {
	        get { return _handledRoutes; }
	        set
	        {
	            _handledRoutes = value; 
	            PropertyChanged.Raise(()=>HandledRoutes);
	        }
	    }
        public ICollectionView HandledRoutesCollViewSource
        {
            get
            {
                // Built once, on first read, from whatever HandledRoutes holds at that moment, and
                // sorted with the newest CreateTime first.
                if (handledRoutesCollViewSource == null)
                {
                    //Grid will create a CollectionViewSource automatically when bound. However, Sorting and Grouping does not work so well in the MVVM pattern. So we will create a CollectionViewSource ourself.
                    handledRoutesCollViewSource = new CollectionViewSource { Source = HandledRoutes };
                    handledRoutesCollViewSource.SortDescriptions.Add(new SortDescription("CreateTime", ListSortDirection.Descending));
                }
                return handledRoutesCollViewSource.View;
            }
        }
	    private int _selectedRouteId;
        public int SelectedRouteId
	    {
            get { return _selectedRouteId; }
            set
            {
                _selectedRouteId = value;
                // A negative id clears the selection without a database call; a zero or positive
                // id is looked up, and SelectedRoute's setter then raises the change notification.
                SelectedRoute = _selectedRouteId >= 0 ? _dao.FindRouteById(_selectedRouteId) : null;
            }
	    }
        private Route _selectedRoute;
        public Route SelectedRoute
        {
            get { return _selectedRoute; }
            set
            {
                _selectedRoute = value;
                PropertyChanged.Raise(() => SelectedRoute);
            }
        }
        private string _searchRouteName;
        public string SearchRouteName
        {
            get { return _searchRouteName; }
            set
            {
                _searchRouteName = value; 
                PropertyChanged.Raise(()=>SearchRouteName);
            }
        }
		#region [ C'tor A - Routines ]
        public SelectRouteWindow()
		{
			InitializeComponent();
            DataContext = this;
            _dao = new NavisDAO();
            FindByName(string.Empty);
		}

        private void FindByName(string name)
        {
            // A null or empty name loads the whole Routes set of the DAO's context, and anything
            // else goes through GetRoutesByName; either way HandledRoutes is replaced by a new
            // collection rather than edited in place.
            if (string.IsNullOrEmpty(name))
            {
                HandledRoutes = new ObservableCollection<Route>(_dao.Context.Routes);
            }
            else
            {
                HandledRoutes = new ObservableCollection<Route>(_dao.GetRoutesByName(name));
            }
        }
		#endregion 
		
		# region [ UI Event Handler routines ]
        #region event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void FilterTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            e.Handled = true;
            FindByName( SearchRouteName);
        }

        private void selectBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            // Writes the backing field directly, so no lookup or notification happens; with no row
            // selected the id becomes -1.
            _selectedRouteId = SelectedRoute != null ? SelectedRoute.RouteId : -1;

            Hide();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DialogResult = true;

            // Gives the same result as the select button: DialogResult true and the selected
            // route's id, or -1.
            _selectedRouteId = SelectedRoute != null ? SelectedRoute.RouteId : -1;

            Hide();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
		{
		}
		
		void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			_dao.Dispose();
			_dao = null;
		}		
		# endregion

		
	}
}
