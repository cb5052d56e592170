using System.Windows;
using System.Windows.Interop;
using System.Drawing;
using Framework.UI.Graphics;

namespace Framework.UI.Graphics
{
    public class DisplayUtilities
    {
        /// <summary>
        /// Open a window centered on a display.  Generally this will be the primary display, but if the owner window is not null
        /// and the owner window is on the primary display, we will open the window centered on the display that primary window
        /// is on.
        /// </summary>
        /// <param name="windowToOpen">The window to open</param>
        /// <param name="owner">The owner window of the window to open</param>
        public static void OpenWindowOnPrimaryMonitor(Window windowToOpen, Window owner)
        {
            bool centeredOnOwner = false;
            windowToOpen.Owner = owner;

            DisplayMode primaryDisplayMode = null;
            if (DisplayManager.PrimaryDisplay != null)
            {
                primaryDisplayMode = DisplayManager.PrimaryDisplay.CurrentDisplayMode;
            }

            // Make sure our owner is on the primary display and if so then center this window within
            // the owner
            if (primaryDisplayMode != null && owner != null)
            {
                double displayScale = Display.PrimaryDpi / 100.0;
                // The owner's WPF coordinates are scaled by the primary DPI to device pixels, so
                // they can be compared with the display bounds.
                Rectangle ownerRectangle = new Rectangle((int)(owner.Left* displayScale), (int)(owner.Top * displayScale), (int)(owner.ActualWidth * displayScale), (int)(owner.ActualHeight * displayScale));
                if (primaryDisplayMode.Bounds.IntersectsWith(ownerRectangle))
                {
                    centeredOnOwner = true;
                }
                else
                {
                    windowToOpen.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            else
            {
                windowToOpen.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Center a window on the primary display
            //  NOTE #1: We don't rely on WindowStartupLocation.CenterScreen, as it doesn't seem to work
            //  NOTE #2: I leave a window.Show() in both code paths, as it allows ComPet to kick in
            //           cases where a window is opened by a client, and we position the window at 
            //           the correct location
            if (centeredOnOwner == true)
            {
                // Positioning waits for Loaded because ActualWidth and ActualHeight are zero until
                // then.
                windowToOpen.Loaded += (s, e) => {
                    windowToOpen.Activate();
                    windowToOpen.Focus();
                    windowToOpen.WindowStartupLocation = WindowStartupLocation.Manual;

                    double displayScale = Display.PrimaryDpi / 100.0;
                    double left = primaryDisplayMode.Left / displayScale;
                    double top = primaryDisplayMode.Top / displayScale;
                    double display_width = primaryDisplayMode.Width / displayScale;
                    double display_height = primaryDisplayMode.Height / displayScale;
                    double window_width = windowToOpen.ActualWidth;
                    double window_height = windowToOpen.ActualHeight;

                    // Worked example: display 1920x1080 at 100% with a 800x600 window gives Left
                    // 560 and Top 240.
                    windowToOpen.Left = left + display_width / 2 - window_width / 2;
                    windowToOpen.Top = top + display_height / 2 - window_height / 2;
                };          
            }

            windowToOpen.Show();
        }
    }
}
