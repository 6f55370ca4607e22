/*
 * Chooses the waypoint symbol template by the waypoint's place in the route.
 */
namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System.Windows;
    using System.Windows.Controls;

    public class WptSymbolTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _normalTemplate;
        private DataTemplate _startTemplate;
        private DataTemplate _endTemplate;
        public DataTemplate NormalTemplate { get => _normalTemplate; set => _normalTemplate = value; }
        public DataTemplate StartTemplate { get => _startTemplate; set => _startTemplate = value; }
        public DataTemplate EndTemplate { get => _endTemplate; set => _endTemplate = value; }


        /// <summary>
        /// Null items and items that are not waypoints get NormalTemplate. IsFirst is checked
        /// before IsLast, so a waypoint that is both first and last gets StartTemplate. For
        /// example, in a three-waypoint route the first gets StartTemplate, the middle
        /// NormalTemplate and the last EndTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
                return NormalTemplate;

            var node = item as NavigationWaypoint;
            if (node != null)
            {
                if (node.IsFirst)
                {
                    return StartTemplate;
                }
                else if (node.IsLast)
                {
                    return EndTemplate;
                }
            }
            return NormalTemplate;
        }

    }

}
