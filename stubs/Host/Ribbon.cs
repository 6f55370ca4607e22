// Stand-in for the old ribbon library's controls (Microsoft.Windows.Controls.Ribbon): the
// framework's own System.Windows.Controls.Ribbon controls do the work.
namespace Microsoft.Windows.Controls.Ribbon
{
    public class RibbonButton : System.Windows.Controls.Ribbon.RibbonButton
    {
    }

    public class RibbonToggleButton : System.Windows.Controls.Ribbon.RibbonToggleButton
    {
    }
}
