/*
 * A button that extends OnyxButton with a numeric range, a current value, a progress brush, an
 * error brush and an error flag. None of them has a change callback, coercion or validation, so
 * the class only stores these values and any drawing from them is left to its style. The static
 * constructor registers every property before any instance can exist, so the getters and setters
 * can rely on the identifier fields.
 */
using System.Windows;
using System.Windows.Media;

namespace Components.UI.Styles
{
    public class OnyxButtonExtended : OnyxButton
    {
        public static readonly DependencyProperty MinValueProperty;
        public static readonly DependencyProperty MaxValueProperty;
        /// <summary>
        /// Value is not held between MinValue and MaxValue, and MinValue may exceed MaxValue, so
        /// any code that turns these into a fraction must handle out-of-range input itself.
        /// </summary>
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty ProgressBrushProperty;
        public static readonly DependencyProperty ErrorBrushProperty;
        public static readonly DependencyProperty IsErrorProperty;

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public Brush ProgressBrush
        {
            get { return (Brush)GetValue(ProgressBrushProperty); }
            set { SetValue(ProgressBrushProperty, value); }
        }
        public Brush ErrorBrush
        {
            get { return (Brush)GetValue(ErrorBrushProperty); }
            set { SetValue(ErrorBrushProperty, value); }
        }
        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        static OnyxButtonExtended()
        {
            // Overriding the default style key makes WPF look for a theme style keyed by
            // OnyxButtonExtended instead of the base button's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OnyxButtonExtended), new FrameworkPropertyMetadata(typeof(OnyxButtonExtended)));
            MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(OnyxButtonExtended), new UIPropertyMetadata(0.0));
            MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(OnyxButtonExtended), new UIPropertyMetadata(100.0));
            // With the defaults 0, 100 and 50, an untouched instance sits at (50 - 0) / (100 - 0),
            // halfway along its range.
            ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(OnyxButtonExtended), new UIPropertyMetadata(50.0));
            // Both brushes default to null, so an element painted with them draws nothing until a
            // value is set.
            ProgressBrushProperty = DependencyProperty.Register("ProgressBrush", typeof(Brush), typeof(OnyxButtonExtended), new UIPropertyMetadata(null));
            ErrorBrushProperty = DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(OnyxButtonExtended), new UIPropertyMetadata(null));
            IsErrorProperty = DependencyProperty.Register("IsError", typeof(bool), typeof(OnyxButtonExtended), new UIPropertyMetadata(false));
        }
    }
}
