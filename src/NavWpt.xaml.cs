/*
 * Waypoint marker control that the map visualizer places for each waypoint.
 */
namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System.Windows.Controls;

    public partial class NavWpt : UserControl
    {
        public NavWpt()
        {
            InitializeComponent();
        }
    }
}
