namespace Framework.UI.UnifiedDisplayManager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Forms;

    using Microsoft.Win32;

    using Application = System.Windows.Application;
    using MessageBox = System.Windows.MessageBox;

    /// <summary>
    /// Provides information and controls for the display and window management of
    /// multiple monitors.
    /// </summary>
    public static class DisplayManager
    {
        private const string _RELEASE_ID = "ReleaseId";
        private const string _WIN_8_DPI_SCALING = "Win8DpiScaling";
        private const string _C_DPI_KEY = @"Control Panel\Desktop";
        private const string _CURRENT_VERSION = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        /// <summary>
        /// Reads a device capability for a device context; used only by DPIDiscrepancyCheck with
        /// index 88 on the main window's context.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        /// <summary>
        /// Stays false unless the static constructor reaches its last step, so any early return
        /// leaves CanUseUdm false.
        /// </summary>
        private static bool isCompatibleWithCurrentWindowsVersion = false;
        private static readonly List<Display> displays;
        public static event EventHandler DisplaySettingsChanged;
        /// <summary>
        /// Runs once on first use of the class. The handler is hooked before any check, so
        /// DisplaySettingsChanged is raised even when the manager is unusable.
        /// </summary>
        static DisplayManager()
        {
            displays = new List<Display>();
            SystemEvents.DisplaySettingsChanged += new EventHandler(systemEvents_DisplaySettingsChanged);

            using (RegistryKey localKey = Registry.LocalMachine.OpenSubKey(_CURRENT_VERSION, false))
            {
                // Requires ReleaseId to parse as a number of at least 1607. A missing key, missing
                // value or non-numeric text all count as incompatible.
                if (!(localKey != null && localKey.GetValue(_RELEASE_ID) != null && double.TryParse(localKey.GetValue(_RELEASE_ID).ToString(), out double releaseVal) && (releaseVal >= 1607)))
                {
                    isCompatibleWithCurrentWindowsVersion = false;
                    return;
                }
            }

            // Returning here leaves the display list empty and the flag false, so the DPI prompt
            // is never shown when UDM is disabled by config.
            if (LaunchConfig.DisableUdm)
            {
                return;
            }

            // Any failure during the DPI prompt is ignored so that it cannot stop display setup.
            try { customDPICheck(); } catch (Exception) { }

            // A fault in DisplayDetails turns UDM off for the rest of the run by setting the
            // launch flag, which CanUseUdm reads.
            if (DisplayDetails.Faulted)
            {
                LaunchConfig.DisableUdm = true;
                return;
            }

            // The list is filled once here; later settings changes only update or deactivate these
            // entries and never add new screens.
            Screen[] screens = Screen.AllScreens;
            foreach (Screen screen in screens)
            {
                displays.Add(new Display(screen));
            }

            isCompatibleWithCurrentWindowsVersion = true;
        }

        /// <summary>
        /// Checks the current version of Windows for compatibility with the Unified Display Manager.
        /// </summary>
        public static bool CanUseUdm
        {
            get { return isCompatibleWithCurrentWindowsVersion && !LaunchConfig.DisableUdm; }
        }

        /// <summary>
        /// Gets a list of all know displays irrespective of whether they are active or not.
        /// <para>Always returns an empty list for operating systems that do not support Unified Display Manager.</para>
        /// </summary>
        /// <returns></returns>
        public static ReadOnlyCollection<Display> GetAllDisplays
        {
            get
            {
                if (!CanUseUdm)
                {
                    // A fresh empty list is returned each time, so callers never get the internal
                    // list when UDM is off.
                    return new ReadOnlyCollection<Display>(new List<Display>());
                }
                return new ReadOnlyCollection<Display>(displays);
            }
        }

        /// <summary>
        /// Gets a list of all knows <see cref="Display"/>'s that are currently active.
        /// <para>Always returns an empty list for operating systems that do not support Unified Display Manager.</para>
        /// </summary>
        /// <returns></returns>
        public static ReadOnlyCollection<Display> GetActiveDisplays
        {
            get
            {
                if (!CanUseUdm)
                {
                    return new ReadOnlyCollection<Display>(new List<Display>());
                }
                // Takes a snapshot of active displays; a later settings change does not alter a
                // collection already returned.
                return new ReadOnlyCollection<Display>(displays.Where(x => x.Active).ToList());
            }
        }

        /// <summary>
        /// Gets the only known <see cref="Display"/> that has the <see cref="Display.IsPrimary"/> property set to true.
        /// <para>Throws for operating systems that do not support Unified Display Manager.</para>
        /// </summary>
        /// <returns></returns>
        public static Display GetPrimaryDisplay
        {
            get
            {
                check();
                // SingleOrDefault throws if more than one active display claims to be primary.
                Display display = GetActiveDisplays.SingleOrDefault(x => x.IsPrimary);
                if (display != null)
                {
                    return display;
                }

                // Falls back to the only active display when none is marked primary; with several
                // displays and no primary it returns null.
                if (GetActiveDisplays.Count == 1)
                {
                    return GetActiveDisplays[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Checks the release ID of the windows Operating System and
        /// returns true only if it is 1809 or above.
        /// </summary>
        /// <returns></returns>
        public static bool IsCreatorsUpdateOrLater()
        {
            // Uses a stricter threshold (1809) than the static constructor (1607). A missing
            // ReleaseId value makes ToString throw, and the catch turns that into false.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_CURRENT_VERSION))
            {
                if (key == null)
                {
                    return false;
                }
                try
                {
                    double verNum;
                    if (double.TryParse(key.GetValue(_RELEASE_ID).ToString(), out verNum))
                    {
                        if (verNum >= 1809)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    //Swallow Exception
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the associated <see cref="Display"/> to the supplied value. It can be determined by which monitor
        /// the supplied handle belongs to.
        /// <para>Returns null if the handle is not valid.</para>
        /// <para>Always returns null for operating systems that do not support Unified Display Manager.</para>
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        public static Display GetDisplayFromHwnd(IntPtr hwnd)
        {
            Screen scrn = Screen.FromHandle(hwnd);
            if (scrn != null)
            {
                // Matches on device name; a screen that was not present at start-up has no entry,
                // so null is returned for it.
                if (GetAllDisplays.Any(x => x.Screen.DeviceName.Equals(scrn.DeviceName)))
                {
                    return GetAllDisplays.Single(x => x.Screen.DeviceName.Equals(scrn.DeviceName));
                }
            }
            return null;
        }

        private static void customDPICheck()
        {
            try
            {
                // The key is opened writable so the value can be cleared below. A
                // SecurityException here, or from SetValue, leads to the administrator prompt.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_C_DPI_KEY, true))
                {
                    if (key == null)
                    {
                        return;
                    }
                    // The cast throws if the value is missing or not a DWORD; the caller's catch
                    // swallows that.
                    if ((int)key.GetValue(_WIN_8_DPI_SCALING) == 1)
                    {
                        MessageBoxResult res = MessageBox.Show("Custom DPI scaling is enabled within Windows. This product may not operate as intended with custom DPI scaling enabled, would you like to disable it now?",
                                                "Custom DPI Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                        if (res == MessageBoxResult.Yes)
                        {
                            // Writing 0 takes effect only after sign-out or restart, as the second
                            // message says.
                            key.SetValue(_WIN_8_DPI_SCALING, 0);
                            MessageBox.Show("Custom DPI scaling has been disabled, please sign out or restart the machine for changes to take effect.",
                                            "Custom DPI Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                }
            }
            catch (System.Security.SecurityException)
            {
                MessageBox.Show("Custom DPI scaling could not be disabled by the application, please run as Administrator and try again.",
                                            "Custom DPI Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Every known display is deactivated first, and only those whose device name still appears
        /// are updated. Displays that are gone stay inactive but remain in the list.
        /// </summary>
        private static void systemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {

            if (CanUseUdm)
            {
                DisplayDetails.Refresh();

                displays.ForEach(x => x.Deactivate());

                foreach (Screen scrn in Screen.AllScreens)
                {
                    // SingleOrDefault throws if two stored displays share a device name.
                    if (displays.SingleOrDefault(x => x.DeviceName.Equals(scrn.DeviceName)) is Display d)
                    {
                        d.UpdateInfo(scrn);
                    }

                }
            }

            // Subscribers are notified even when UDM cannot be used, with the original sender and
            // arguments.
            DisplaySettingsChanged?.Invoke(sender, e);
        }

        private static void check()
        {
            if (!CanUseUdm)
            {
                throw new Exception("UnifiedDisplayManager cannot be used on windows major versions older than 10");
            }
        }

        /// <summary>
        /// Attempts to determine if there is a discrepency between the Windows determined DPI (via ScreenInfo) used during graphics drawing time and the display hardware
        /// determined DPI (Hardware Set DPI)  that could cause a textural scaling mismatch.
        /// </summary>
        /// <returns></returns>
        public static float DPIDiscrepancyCheck()
        {
            // should always be accurate
            float dpiDivisor = Graphics.DisplayManager.PrimaryDisplay.GetDPIDivisor();

            // may be different in certain cases due to use of LogPixelsX or windows determined DPI returning 96 at 125/175 %
            try
            {
                // Index 88 is the logical pixels per inch along X. Dividing by 96 gives a ratio,
                // for example 120 / 96 = 1.25.
                float hardwareDetermined;
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow)
                    .Handle))
                {
                    IntPtr hdc = graphics.GetHdc();
                    hardwareDetermined = GetDeviceCaps(hdc, 88) / 96.0f; // 8 (HORZRES) is fixed, 88 (LogPixelsX) is adjusted but our values are fixed % values
                    graphics.ReleaseHdc(hdc);
                }

                // if they do not match then we should return the different value for use in any future calculations.
                if (!hardwareDetermined.Equals(dpiDivisor))
                {
                    // The hardware ratio wins whenever it differs. Any failure, such as no main
                    // window, falls back to the primary display divisor.
                    return hardwareDetermined;
                }
            }
            catch (Exception)
            {
                //Do nothing
            }
            return dpiDivisor;
        }

        /// <summary>
        /// Attempts to center the supplied window on the only known monitor that has the <see cref="Display.IsPrimary"/> property set to true.
        /// <para>If the supplied <see cref="Display"/> cannot be determined the supplied window will be centered on the on the only monitor if only one is connected.</para>
        /// <para>If more than one monitor is connected and no primary monitor can be determined the default method of centering on new window prime will be used.</para>
        /// </summary>
        /// <param name="wind"></param>
        public static void CenterWindowOnPrimaryDisplay(Window wind)
        {
            if (CanUseUdm && GetPrimaryDisplay != null)
            {
                wind.WindowStartupLocation = WindowStartupLocation.Manual;
                // Centres using the primary display's current size. For example, a left edge of 0,
                // a width of 1920 and a window 800 wide give Left = 0 + 960 - 400 = 560.
                Size ratios = GetPrimaryDisplay.GetCurrentBoundsIgnoreDiscrepancy;
                wind.Left = (GetPrimaryDisplay.Screen.Bounds.Left + (ratios.Width / 2)) - (wind.Width / 2);
                wind.Top = (GetPrimaryDisplay.Screen.Bounds.Top + (ratios.Height / 2)) - (wind.Height / 2);
            }
            else
            {
                wind.WindowStartupLocation = WindowStartupLocation.Manual;
                Graphics.DisplayMode primDisplayMode = Graphics.DisplayManager.PrimaryDisplay.CurrentDisplayMode;
                wind.Left = (primDisplayMode.Left + (primDisplayMode.Width / 2)) - (wind.Width / 2);
                wind.Top = (primDisplayMode.Top + (primDisplayMode.Height / 2)) - (wind.Height / 2);
            }
        }

        /// <summary>
        /// Attempts to center the specified window on the monitor that contains the supplied Point.
        /// </summary>
        /// <param name="wind"></param>
        /// <param name="point"></param>
        public static void CenterWindowOnPoint(Window wind, System.Drawing.Point point)
        {
            if (CanUseUdm && GetPrimaryDisplay != null)
            {
                foreach (Display display in GetActiveDisplays)
                {
                    if (display.ScreenRect.Contains(point))
                    {
                        // The scale as a fraction, for example 125 gives 1.25, as the fallback
                        // below uses.
                        float currentScale = display.CurrentDPI.Value / 100.0f;
                        wind.WindowStartupLocation = WindowStartupLocation.Manual;
                        // Nothing is changed when no active display contains the point.
                        wind.Top = point.Y * currentScale;
                        wind.Left = point.X * currentScale;
                        break;
                    }
                }
            }
            else
            {
                float dpi = Graphics.DisplayManager.PrimaryDisplay.GetDPIDivisor();
                wind.WindowStartupLocation = WindowStartupLocation.Manual;
                wind.Top = point.Y * dpi;
                wind.Left = point.X * dpi;
            }
        }

        /// <summary>
        /// Gets the current DPI of the monitor with the specified DevceName.
        /// <para>If the monitor specified cannot be found then the current DPI of the primary monitor is returned.</para>
        /// <para>If the primary monitor cannot be found the DPI from the first active monitor is returned.</para>
        /// <para>If there are no active monitors 1 will be returned.</para>
        /// <para>Throws for operating systems that do not support Unified Display Manager.</para>
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static float GetDPIByName(string name)
        {
            check();
            if (GetActiveDisplays.Any(x => x.DeviceName == name))
            {
                // Single is safe here because Any has already matched, unless two active displays
                // share the name.
                return GetActiveDisplays.Single(x => x.DeviceName == name).CurrentDPIValues.Current;
            }
            else if (GetActiveDisplays.Count == 0)
            {
                return 1;
            }
            else if (GetPrimaryDisplay != null)
            {
                return GetPrimaryDisplay.CurrentDPIValues.Current;
            }
            else if (GetActiveDisplays.Any())
            {
                return GetActiveDisplays[0].CurrentDPIValues.Current;
            }

            return 1;
        }

        /// <summary>
        /// Checks each active <see cref="Display"/> in a recursive manner and determines if any of the screens don't support the values currently
        /// in use (as returned from GetActiveDisplays) or if any of the checked screens don't support the supplied min X or Y values.
        /// It drills down to the highest DPI min/max value the the lowest common denominator among all monitors.
        /// This is most commonly used in a programmatic way to ensure that all monitors can support the current application window size.
        /// </summary>
        /// <param name="minXRes"></param>
        /// <param name="minYRes"></param>
        /// <returns></returns>
        public static DPI GetHighestCommonDPI(float? minXRes, float? minYRes)
        {
            check();
            uint val = uint.MaxValue;
            // If either minimum is missing the result is always 100%.
            if(minXRes != null && minYRes != null)
            {
                ReadOnlyCollection<Display> screens = GetActiveDisplays;
                int cnt = screens.Count;
                // Starts val at the smallest original maximum across all screens, never below 100.
                // For example, maximums of 200 and 150 give 150.
                for (int c = cnt - 1; c >= 0; c--)
                {
                    val = Math.Max(Math.Min(screens[c].OriginalDPIValues.Maximum, val), 100);
                }
                // Whenever one screen's working area at the current scale falls below the minimum,
                // the scale steps down one level and all screens are checked again from the first
                // one. The loop stops at 100%.
                for (int i = 0; i < cnt && val > DPI.DPI_100.Value; i++)
                {
                    Display screen = screens[i];
                    float multiplier = ((float)val / 100);
                    // For example, a working area 1920 wide at 150% gives 1280 usable units.
                    float width = (screen.Screen.WorkingArea.Width / multiplier);
                    float height = (screen.Screen.WorkingArea.Height / multiplier);
                    if ((width < minXRes || height < minYRes))
                    {
                        // DPIFromUINT returns null when val is not a listed level, so
                        // ScaleBackOnce would then throw.
                        val = DPI.ScaleBackOnce(DPI.DPIFromUINT(val)).Value;
                        i = -1;
                    }
                }
            }
            else
            {
                val = DPI.DPI_100.Value;
            }
            
            return DPI.DPIFromUINT(val);
        }

        /// <summary>
        /// Checks if a supplied screen contains the scaling values needed to support the suppled DPI value.
        /// Compares the current DPI window with the current maximum and min supported DPI values.
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="Display"></param>
        /// <returns></returns>
        public static bool SupportsDPIValue(DPI Value, ref Display Display)
        {
            // The check is inclusive at both ends, against the display's current minimum and
            // maximum, not its original ones.
            return Display.CurrentDPIValues.Maximum >= Value.Value && Display.CurrentDPIValues.Minimum <= Value.Value;
        }
    }
}
