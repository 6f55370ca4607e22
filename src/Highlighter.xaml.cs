/*
 * Map overlay control that marks a single point.
 */
namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    public partial class Highlighter : UserControl
    {
        public Highlighter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the control, then switches fenceCanvas from Hidden back to Visible, so it goes
        /// through a visibility change even when it was already visible.
        /// </summary>
        public void Flash()
        {
            this.Visibility = Visibility.Visible;
            fenceCanvas.Visibility = Visibility.Hidden;
            fenceCanvas.Visibility = Visibility.Visible;
        }
    }
}
