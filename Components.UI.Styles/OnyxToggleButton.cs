using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Components.UI.Styles
{
    /// <summary>
    /// Represents customized toggle button.
    /// </summary>
    public class OnyxToggleButton : ToggleButton
    {
        public static readonly DependencyProperty ButtonStrokeColorProperty;
        public static readonly DependencyProperty ButtonStrokeWidthProperty;
        /// <summary>
        /// Specifies the corner radius.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty;
        /// <summary>
        /// Identifies the OnColor dependency property.
        /// </summary>
        public static readonly DependencyProperty OnColorProperty;
        /// <summary>
        /// Identifies the RoColor dependency property.
        /// </summary>
        public static readonly DependencyProperty RoColorProperty;
        /// <summary>
        /// Identifies the OffColor dependency property.
        /// </summary>
        public static readonly DependencyProperty OffColorProperty;
        /// <summary>
        /// Identifies the IsExtSrcBlack dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExtSrcBlackProperty;

        /// <summary>
        /// Every default brush here comes from Application.Current.FindResource with no fallback.
        /// The application and these resource keys must exist before the type is first touched, or
        /// type initialization fails. The brushes are captured once and shared by all instances.
        /// </summary>
        static OnyxToggleButton()
        {
            ButtonStrokeColorProperty = DependencyProperty.Register("ButtonStrokeColor", typeof(Brush), typeof(OnyxToggleButton), new PropertyMetadata((Brush)Application.Current.FindResource("UIBorderBrush")));
            ButtonStrokeWidthProperty = DependencyProperty.Register("ButtonStrokeWidth", typeof(int), typeof(OnyxToggleButton), new PropertyMetadata(1));
            // No DefaultStyleKey override is made here, so the control keeps ToggleButton's theme
            // style. The custom properties only show through a style or template that binds them.
            CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(OnyxToggleButton), new UIPropertyMetadata(new CornerRadius(0)));
            OnColorProperty = DependencyProperty.Register("OnColor", typeof(Brush), typeof(OnyxToggleButton), new UIPropertyMetadata((Brush)Application.Current.FindResource("UIThemeColorBrush")));
            RoColorProperty = DependencyProperty.Register("RoColor", typeof(Brush), typeof(OnyxToggleButton), new UIPropertyMetadata((Brush)Application.Current.FindResource("UIButtonHIBrush")));
            OffColorProperty = DependencyProperty.Register("OffColor", typeof(Brush), typeof(OnyxToggleButton), new UIPropertyMetadata((Brush)Application.Current.FindResource("UIButtonBrush")));
            IsExtSrcBlackProperty = DependencyProperty.Register("IsExtSrcBlack", typeof(bool), typeof(OnyxToggleButton), new PropertyMetadata(false));
            // These overrides change the Background and BorderBrush defaults for this type and
            // every subclass, without touching other ToggleButtons.
            BackgroundProperty.OverrideMetadata(typeof(OnyxToggleButton), new FrameworkPropertyMetadata((Brush)Application.Current.FindResource("UIButtonBrush")));
            BorderBrushProperty.OverrideMetadata(typeof(OnyxToggleButton), new FrameworkPropertyMetadata((Brush)Application.Current.FindResource("UIBorderBrush")));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OnyxToggleButton"/> class.
        /// </summary>
        public OnyxToggleButton()
        {
            // The handler below removes itself on the first Initialized event, so it runs at most
            // once per instance.
            Initialized += OnInitialized;
        }

        private void OnInitialized(object sender, System.EventArgs e)
        {
            Initialized -= OnInitialized;
        }

        /// <summary>
        /// Gets or sets the corner radius of the specified element.
        /// </summary>
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        /// <summary>
        /// Gets or sets the OnColor brush.
        /// </summary>
        public Brush OnColor { get { return (Brush)GetValue(OnColorProperty); } set { SetValue(OnColorProperty, value); } }
        /// <summary>
        /// Gets or sets the RoColor brush.
        /// </summary>
        public Brush RoColor { get { return (Brush)GetValue(RoColorProperty); } set { SetValue(RoColorProperty, value); } }
        /// <summary>
        /// Gets or sets the OffColor brush.
        /// </summary>
        public Brush OffColor { get { return (Brush)GetValue(OffColorProperty); } set { SetValue(OffColorProperty, value); } }
        public bool IsExtSrcBlack { get { return (bool)GetValue(IsExtSrcBlackProperty); } set { SetValue(IsExtSrcBlackProperty, value); } }


        public int ButtonStrokeWidth { get { return (int)GetValue(ButtonStrokeWidthProperty); } set { SetValue(ButtonStrokeWidthProperty, value); } }
        public Brush ButtonStrokeColor { get { return (Brush)GetValue(ButtonStrokeColorProperty); } set { SetValue(ButtonStrokeColorProperty, value); } }
    }
}
