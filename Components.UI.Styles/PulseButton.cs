/*
 * A toggle button with one extra flag, IsPulsing, for its style to read. The field is declared
 * after the static constructor but assigned inside it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Components.UI.Styles
{
    public class PulseButton : ToggleButton
    {
        static PulseButton()
        {
            // IsPulsing starts as false.
            IsPulsingProperty = DependencyProperty.Register("IsPulsing", typeof(bool), typeof(PulseButton), new UIPropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PulseButton), new FrameworkPropertyMetadata(typeof(PulseButton)));
        }

        public static readonly DependencyProperty IsPulsingProperty;

        public bool IsPulsing
        {
            get { return (bool)GetValue(IsPulsingProperty); }
            set { SetValue(IsPulsingProperty, value); }
        }
    }
}
