/*
 * Registers two toolbar controls. One is the man-overboard button, whose command comes from the
 * shared Commands singleton. The other is a toggle that shows or hides the navigation window.
 */
namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using Framework.Rawe.Core;
    using SystemEx;
    using SystemEx.Localization.XamlMarkupExtension;
    using SystemEx.WPF;

    public class MobToolbarButton : MenuControl
    {
        protected override MenuControlRegistration GetRegistration()
        {
            return new MenuControlRegistration
            {
                Index = 0,
                MenuType = MenuControlType.Toolbar
            };
        }

        protected override System.Windows.FrameworkElement GetRegistrationControl()
        {
            var b = new Button
            {
                Content = new Image
                {
                    Source = new BitmapImage(new Uri("/NavigationPlugin;component/icons/overboard_32px.png",
                            UriKind.RelativeOrAbsolute))
                }
            };
            // The button passes itself as the command parameter.
            b.CommandParameter = b;
            // Binds the command instead of assigning it. A command placed on the Commands
            // singleton later raises PropertyChanged, and the binding then reaches this button.
            b.SetBinding(Button.CommandProperty, new Binding(Property.GetPropertyName<Commands>(x => x.CreateMobCommand))
            {
                Source =Singleton<Commands>.Instance,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            // The tooltip follows the translation's Value, so it changes along with the language.
            b.SetBinding(ToolTipProperty, new Binding("Value") { Source = new TranslationData("t_mob", typeof(TH)) });
            return b;
        }
    }



    /// <summary>
    /// Exported so its window and control manager can be imported before the control is built.
    /// </summary>
    [Export]
    public class ShowNavigationWindowButton : MenuControl
    {
        [Import]
        private NavigationManagerWindow _window;

        [Import]
        private IControlManager _controlManager;

        protected override MenuControlRegistration GetRegistration()
        {
            return new MenuControlRegistration
            {
                Index = 21,
                MenuType = MenuControlType.Toolbar
            };

        }

        /// <summary>
        /// The toggle's checked state and the window's IsWindowVisible update each other through a
        /// two-way binding. Clicking the toggle also asks the control manager to apply the new
        /// visibility.
        /// </summary>
        protected override System.Windows.FrameworkElement GetRegistrationControl()
        {
            var b = new ToggleButton()
            {
                Content = new Image()
                {
                    Source = new BitmapImage(new Uri("/NavigationPlugin;component/icons/navigate_32px.png", UriKind.RelativeOrAbsolute))
                },
                CommandParameter = true
            };
            // With TwoWay binding, a click writes IsWindowVisible before the command runs, and a
            // window shown or hidden elsewhere updates the toggle.
            b.SetBinding(
                ToggleButton.IsCheckedProperty,
                new Binding("IsWindowVisible")
                {
                    Source = _window,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

            // The binding has already set IsWindowVisible from the toggle, so that state is passed on.
            b.Command = new RelayCommand(param => {
                _controlManager.ChangeWindowVisibility(_window, _window.IsWindowVisible);
            });

            b.SetBinding(
                ToolTipProperty,
                new Binding("Value")
                {
                    Source = new TranslationData("t_navigation_window", typeof(TH))
                });


            return b;
        }
    }
}
