/*
 * Adds a ribbon toggle button to the navigation group that shows or hides the navigation window.
 * The button's checked state and label come from bindings, and the window supplies the command.
 */
namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    using Framework.Rawe.Core;
    using SystemEx.Localization.XamlMarkupExtension;
    

    public class ShowNaviWindowBtn : MenuControl
    { 
        [System.ComponentModel.Composition.Import]
        private NavigationManagerWindow _window;

        /// <summary>
        /// Places the button under the SailingTab/NavigationGroup path of the ribbon.
        /// </summary>
        protected override MenuControlRegistration GetRegistration()
        {
            return new MenuControlRegistration
            {
                Path = "SailingTab/NavigationGroup",
                Index = -1,
                MenuType = MenuControlType.Ribbon
            };
        }

        /// <summary>
        /// Reads _window, so the import must be satisfied before this method runs.
        /// </summary>
        protected override FrameworkElement GetRegistrationControl()
        {
            var bmi = new BitmapImage(new Uri( "/NavigationPlugin;component/icons/navigate_32px.png",
                    UriKind.RelativeOrAbsolute));

            var b = new Microsoft.Windows.Controls.Ribbon.RibbonToggleButton
            {
                LargeImageSource = bmi,
                 Margin = new Thickness(0, 0, 6,0),
                
               
            };

            // The two-way binding keeps the toggle and IsWindowVisible in step in both directions.
            b.SetBinding(
                ToggleButton.IsCheckedProperty,
                new Binding("IsWindowVisible")
                {
                    Source = _window,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            // The window's own toggle command runs on click, with the button passed as its
            // parameter.
            b.CommandParameter = b;
            b.Command = _window.ToggleWindowVisibleCommand;

            // The label and tooltip follow their translations' Value, so they change with the
            // language.
            b.SetBinding(
                Microsoft.Windows.Controls.Ribbon.RibbonToggleButton.LabelProperty,
                new Binding("Value")
                {
                    Source = new TranslationData("L_NAVIG_WINDOW", typeof(TH))
                });
            b.SetBinding(
                Microsoft.Windows.Controls.Ribbon.RibbonToggleButton.ToolTipProperty,
                new Binding("Value")
                    {
                        Source = new TranslationData("TT_NAVIG_WINDOW", typeof(TH))
                    });
            

            return b;
        }
    }
}
