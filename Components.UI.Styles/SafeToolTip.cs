using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using FrameWork.Versions.CLR;

namespace Components.UI.Styles
{
    public class SafeToolTip : System.Windows.Controls.ToolTip
    {
        /// <summary>
        /// Set once during type initialization. A later change to the setting is not seen by
        /// tooltips created afterwards.
        /// </summary>
        private static bool IsTouch;
        public SafeToolTip()
        {
            // In touch mode the content is cleared and no Opened handler is attached. Content
            // assigned after construction, for example from XAML, replaces this null.
            if (IsTouch)
            {
                Content = null;
                return;
            }

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The Opened event is raised before the Popup is actually shown and positioned.
                this.Opened += SafeToolTipLoaded;
            }
        }

        static SafeToolTip()
        {
            // The comparison ignores case, so any casing of "true" turns on touch mode.
            if (Access.Setting("/product/touch").Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                IsTouch = true;
            }

            DefaultStyleKeyProperty.OverrideMetadata(typeof(SafeToolTip), new FrameworkPropertyMetadata(typeof(SafeToolTip)));
        }

        private void SafeToolTipLoaded(object sender, RoutedEventArgs e)
        {
            // Since AllowsTransparency causes the whole Popup to be bitmap cached, removing it will fix the scaling issue.

            // Walk up the tree to find the Popup
            Visual parent = sender as System.Windows.Controls.ToolTip;
            FrameworkElement kid = null;
            // Climbs to the topmost visual. Its logical Parent is the Popup that hosts the
            // tooltip.
            while (parent != null)
            {
                kid = parent as FrameworkElement;
                parent = VisualTreeHelper.GetParent(parent) as Visual;
            }

            System.Windows.Controls.Primitives.Popup popupControl = null;
            if (kid != null)
            {
                popupControl = kid.Parent as System.Windows.Controls.Primitives.Popup;
            }

            // The fix-up only runs while the popup still has transparency. Otherwise the handler
            // just unhooks itself.
            if (popupControl != null && popupControl.AllowsTransparency)
            {
                // Ensure that the Positioning Rectangle is not changed by setting it to itself.
                popupControl.PlacementTarget = popupControl.PlacementTarget;

                popupControl.VerticalOffset = -2.0;

                popupControl.AllowsTransparency = false;
                e.Handled = true;

                // Animation breaks if you just re-position it, so we close and re-open the tooltip.
                if (sender is System.Windows.Controls.ToolTip)
                {
                    (sender as System.Windows.Controls.ToolTip).IsOpen = false;
                    // The tooltip reopens only if the mouse is still over its target, so one left
                    // during the idle delay stays closed.
                    Action tooltipDisplayAction = (() =>
                    {
                        // Ensure that the tool tip should actually be re-opened.
                        if (popupControl.PlacementTarget != null && popupControl.PlacementTarget.IsMouseOver)
                        {
                            (sender as System.Windows.Controls.ToolTip).IsOpen = true;
                        }
                    });

                    // Either way the reopen is queued at ApplicationIdle, so it runs after the
                    // close has been processed.
                    if (this.Dispatcher.CheckAccess())
                    {
                        this.Dispatcher.BeginInvoke(tooltipDisplayAction, System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
                    }
                    else
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(tooltipDisplayAction, System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
                    }
                }
            }

            // Removed after the first open on every path, so the popup change is made at most once
            // per instance.
            Opened -= SafeToolTipLoaded;
        }
    }
}
