namespace Framework.UI.UnifiedDisplayManager
{
    using System.Windows;
    using System.Windows.Forms;
    using Structures;

    /// <summary>
    /// One screen known to the unified display manager, with its DPI scaling.
    /// </summary>
    public class Display
    {
        public Screen Screen { get; private set; }
        public string DeviceName { get { return Screen.DeviceName; } }
        public bool Active { get; private set; }
        public bool IsPrimary { get { return Screen.Primary; } }
        public DPI_SCALING_INFO CurrentDPIValues { get; private set; }
        /// <summary>
        /// The first scaling read, when the display became known.
        /// </summary>
        public DPI_SCALING_INFO OriginalDPIValues { get; private set; }
        public DPI CurrentDPI { get { return DPI.DPIFromDPI_SCALING_INFO(CurrentDPIValues); } }
        public System.Drawing.Rectangle ScreenRect { get { return Screen.Bounds; } }

        /// <summary>
        /// The screen's bounds divided by its current scale.
        /// </summary>
        public Size GetCurrentBoundsIgnoreDiscrepancy
        {
            get
            {
                double scale = CurrentDPI.Value / 100.0;
                return new Size(Screen.Bounds.Width / scale, Screen.Bounds.Height / scale);
            }
        }

        public Display(Screen screen)
        {
            UpdateInfo(screen);
            OriginalDPIValues = CurrentDPIValues;
        }

        public void Deactivate()
        {
            Active = false;
        }

        public void UpdateInfo(Screen screen)
        {
            Screen = screen;
            Active = true;
            CurrentDPIValues = DisplayDetails.TryGetDisplay(screen.DeviceName, out DPI_SCALING_INFO scaling, out SourceInfo source, out TargetInfo target)
                ? scaling : new DPI_SCALING_INFO(100);
        }
    }
}
