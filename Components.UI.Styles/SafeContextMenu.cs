using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Components.UI.Styles
{
    /// <summary>
    /// A subclass of the WPF ContextMenu that works around a bug where scaling is not applied properly.
    /// http://stackoverflow.com/questions/9064842/wpf-scaletransform-causes-clipped-popup
    /// </summary>
    public class SafeContextMenu : ContextMenu
    {
        public SafeContextMenu()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The Opened event is raised before the Popup is actually shown and positioned.
                this.Opened += SafeContextMenuLoaded;
            }
        }

        static SafeContextMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SafeContextMenu), new FrameworkPropertyMetadata(typeof(SafeContextMenu)));
        }

        private void SafeContextMenuLoaded(object sender, RoutedEventArgs e)
        {
            // Since AllowsTransparency causes the whole Popup to be bitmap cached, removing it will fix the scaling issue.
            Visual parent = sender as ContextMenu;
            FrameworkElement child = null;
            while (parent != null)
            {
                child = parent as FrameworkElement;
                parent = VisualTreeHelper.GetParent(parent) as Visual;
            }
            // Same lookup as in SafeToolTip: the logical Parent of the topmost visual is the
            // hosting Popup.
            Popup popup = null;
            if (child != null)
            {
                popup = child.Parent as Popup;
            }

            // Runs only while transparency is still on. A popup already changed falls through to
            // the unhook below.
            if (popup != null && popup.AllowsTransparency)
            {
                // Ensure that the Positioning Rectangle is not changed by setting it to itself.
                popup.PlacementTarget = popup.PlacementTarget;
                popup.AllowsTransparency = false;
                e.Handled = true;

                // Animation breaks if you just re-position it, so we close and re-open the context menu.
                ContextMenu menu = sender as ContextMenu;
                if (menu != null)
                {
                    // Unlike SafeToolTip, the menu is reopened unconditionally, and always through
                    // Application.Current's dispatcher at ApplicationIdle, after the close has
                    // been processed.
                    menu.IsOpen = false;
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(delegate ()
                    {
                        menu.IsOpen = true;
                    }), DispatcherPriority.ApplicationIdle);
                }
            }

            // Removed after the first open on every path, so the close and reopen happen at most
            // once per instance.
            Opened -= SafeContextMenuLoaded;
        }
    }
}
