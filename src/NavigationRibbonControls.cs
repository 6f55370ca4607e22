namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    using Microsoft.Windows.Controls.Ribbon;
    using Framework.Rawe.Core;
    using SystemEx.Localization.XamlMarkupExtension;

    /// <summary>
    /// Ribbon controls placed after ShowNaviWindowBtn in the Sailing tab's navigation group. The
    /// navigation window sets the commands of their buttons and binds their toggles.
    /// </summary>
    public abstract class NavigationRibbonControl : MenuControl
    {
        private readonly int _index;

        protected NavigationRibbonControl(int index)
        {
            _index = index;
        }

        protected override MenuControlRegistration GetRegistration()
        {
            return new MenuControlRegistration
            {
                Path = "SailingTab/NavigationGroup",
                Index = _index,
                MenuType = MenuControlType.Ribbon
            };
        }

        /// <summary>
        /// Binds the label and the tooltip to their localised texts; a null key leaves that one unset.
        /// </summary>
        protected static T Localised<T>(T element, DependencyProperty labelProperty, string labelKey, string toolTipKey)
            where T : FrameworkElement
        {
            if (labelKey != null)
                element.SetBinding(labelProperty, new Binding("Value") { Source = new TranslationData(labelKey, typeof(TH)) });
            if (toolTipKey != null)
                element.SetBinding(FrameworkElement.ToolTipProperty, new Binding("Value") { Source = new TranslationData(toolTipKey, typeof(TH)) });
            return element;
        }

        protected static RibbonButton NewButton(string labelKey, string toolTipKey, string icon = null)
        {
            var b = new RibbonButton { Margin = new Thickness(0, 0, 6, 0) };
            if (icon != null)
            {
                b.SmallImageSource = new BitmapImage(new Uri("/NavigationPlugin;component/icons/" + icon,
                    UriKind.RelativeOrAbsolute));
            }
            return Localised(b, RibbonButton.LabelProperty, labelKey, toolTipKey);
        }
    }

    /// <summary>A single ribbon button; the window casts its Control to RibbonButton.</summary>
    public abstract class RibbonCommandBtn : NavigationRibbonControl
    {
        private readonly string _labelKey;
        private readonly string _toolTipKey;
        private readonly string _icon;

        protected RibbonCommandBtn(int index, string labelKey, string toolTipKey, string icon = null) : base(index)
        {
            _labelKey = labelKey;
            _toolTipKey = toolTipKey;
            _icon = icon;
        }

        protected override FrameworkElement GetRegistrationControl()
        {
            return NewButton(_labelKey, _toolTipKey, _icon);
        }
    }

    public class StartRouteCommandBtn : RibbonCommandBtn
    {
        public StartRouteCommandBtn() : base(0, TH.L_ROUTE, TH.TT_ROUTE_NAVIG, "start-route_16px.png")
        {
        }
    }

    public class GotoPoiCommandBtn : RibbonCommandBtn
    {
        public GotoPoiCommandBtn() : base(1, TH.L_POI, TH.TT_POI_NAVIG, "start-poi_16px.png")
        {
        }
    }

    public class ZoomToRouteCommandBtn : RibbonCommandBtn
    {
        public ZoomToRouteCommandBtn() : base(2, TH.L_ZOOM, TH.TT_ZOOM_NAVIG)
        {
        }
    }

    public class ReverseRouteCommandBtn : RibbonCommandBtn
    {
        public ReverseRouteCommandBtn() : base(3, TH.L_REVERSE, TH.TT_REVERSE)
        {
        }
    }

    /// <summary>
    /// Previous, next and stop buttons; they exist as soon as the instance does, so the window can
    /// set their commands before the panel is built.
    /// </summary>
    public class NextPrevPanel : NavigationRibbonControl
    {
        public NextPrevPanel() : base(4)
        {
        }

        public RibbonButton PrevBtn { get; } = NewButton(TH.C_MOVE_TO_PREV, null);

        public RibbonButton NextBtn { get; } = NewButton(TH.C_MOVE_TO_NEXT, null);

        public RibbonButton StopBtn { get; } = NewButton(TH.C_STOP, TH.T_STOP);

        protected override FrameworkElement GetRegistrationControl()
        {
            return new StackPanel { Children = { PrevBtn, NextBtn, StopBtn } };
        }
    }

    /// <summary>
    /// Toggles for the arrival sound, flash and question; the window binds them two-way to the
    /// plugin settings.
    /// </summary>
    public class ArrivalActionSettings : NavigationRibbonControl
    {
        public ArrivalActionSettings() : base(5)
        {
        }

        public RibbonToggleButton SoundToggle { get; } = NewToggle(TH.TT_ARRIVE_SOUND);

        public RibbonToggleButton FlashToggle { get; } = NewToggle(TH.TT_ARRIVE_FLASH);

        public RibbonToggleButton AskToggle { get; } = NewToggle(TH.TT_ARRIVE_ASK);

        protected override FrameworkElement GetRegistrationControl()
        {
            var label = Localised(new TextBlock(), TextBlock.TextProperty, TH.L_ARRIVAL, TH.TT_ARRIVAL);
            return new StackPanel { Children = { label, SoundToggle, FlashToggle, AskToggle } };
        }

        private static RibbonToggleButton NewToggle(string key)
        {
            return Localised(new RibbonToggleButton(), RibbonToggleButton.LabelProperty, key, key);
        }
    }
}
