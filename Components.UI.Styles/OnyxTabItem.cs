/*
 * A TabItem with a corner radius, a tab brush and an embossing visibility, which selects itself on
 * a left mouse press and skips the base keyboard-focus preview step. The static constructor
 * registers the properties and the style key once.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
namespace Components.UI.Styles
{
    /// <summary>
    /// Represents a control that allows you to switch between different pages in the UI.
    /// </summary>
    public class OnyxTabItem : TabItem
    {
        public static readonly DependencyProperty CornerRadiusProperty;
        public static readonly DependencyProperty TabColorProperty;
        public static readonly DependencyProperty EmbossingProperty;

        /// <summary>
        /// The empty body with no base call means that whatever TabItem does in this step never
        /// runs for this class.
        /// </summary>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e) { }

        static OnyxTabItem()
        {
            CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(OnyxTabItem), new UIPropertyMetadata(new CornerRadius(0)));
            // The default brush is fixed once, when the type is first used. With no application,
            // no main window yet, or design mode, it is Brushes.Blue. Otherwise it is looked up as
            // TabBlueBrush, and FindResource throws if that key is absent. All instances share
            // this default, and later changes to the resource do not reach it.
            TabColorProperty =
                DependencyProperty.Register("TabColor", typeof(Brush), typeof(OnyxTabItem),
                    new UIPropertyMetadata((Application.Current == null || Application.Current.MainWindow == null || DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow)) ? Brushes.Blue : (Brush)Application.Current.FindResource("TabBlueBrush")));
            EmbossingProperty =
                DependencyProperty.Register("Embossing", typeof(Visibility), typeof(OnyxTabItem),
                    new UIPropertyMetadata(Visibility.Visible));
            // WPF then looks for a theme style keyed by OnyxTabItem instead of TabItem's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OnyxTabItem), new FrameworkPropertyMetadata(typeof(OnyxTabItem)));
        }

        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public Brush TabColor { get { return (Brush)GetValue(TabColorProperty); } set { SetValue(TabColorProperty, value); } }
        public Visibility Embossing { get { return (Visibility)GetValue(EmbossingProperty); } set { SetValue(EmbossingProperty, value); } }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {

            // The tab is selected before TabItem handles the press, so a left click always selects
            // it.
            IsSelected = true;
            base.OnMouseLeftButtonDown(e);
        }
    }
}
