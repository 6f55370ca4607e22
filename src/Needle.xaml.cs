/*
 * Needle marker drawn at the current waypoint. Its rotation comes from the RotateAngle dependency
 * property, which the map visualizer binds to the negated map rotation.
 */
namespace WELNEVEL.NAVIS.Plugins.NavigationPlugin
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public partial class Needle : UserControl
    {

        /// <summary>
        /// Defaults to NaN. The change callback copies each new value into rotateTransform, which
        /// changes the needle's rotation.
        /// </summary>
        public static readonly DependencyProperty RotateAngleProperty =
    DependencyProperty.Register("RotateAngle", typeof(double), typeof(Needle), new FrameworkPropertyMetadata(double.NaN,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnRotationAngleChanged));

        public double RotateAngle
        {
            get { return (double)GetValue(RotateAngleProperty); }
            set { SetValue(RotateAngleProperty, value); }
        }

        public static void OnRotationAngleChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs ea)
        {
            // The callback is registered only for Needle, so any other owner throws
            // NotSupportedException.
            Needle needleElement = dependencyObject as Needle;
            if (needleElement == null)
                throw new NotSupportedException("Only NeedleElement is supported.");

            if (ea.OldValue == ea.NewValue)
                return;

            needleElement.rotateTransform.Angle = (double)ea.NewValue;
        }

        public Needle()
        {
            InitializeComponent();
        }
    }
}
