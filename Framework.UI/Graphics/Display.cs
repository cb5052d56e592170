using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Framework.UI.Graphics
{
    /// <summary>
    /// One display output, as EnumDisplayDevices names it, with its current mode.
    /// </summary>
    public class Display
    {
        /// <summary>
        /// Modes smaller than this in either dimension mark a case display.
        /// </summary>
        private const int CASE_DISPLAY_MAX_WIDTH = 1280;
        private const int CASE_DISPLAY_MAX_HEIGHT = 720;
        /// <summary>
        /// GetDeviceCaps index of the logical pixels per inch along X.
        /// </summary>
        private const int LOGPIXELSX = 88;

        [DllImport("gdi32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);
        [DllImport("gdi32.dll")]
        private static extern bool DeleteDC(IntPtr hdc);
        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        private DisplayDeviceParams m_DeviceParams = DisplayDeviceParams.Empty;
        private DevMode m_DevMode = DevMode.Empty;
        private bool m_IsCaseDisplay = false;

        public string DisplayName { get { return m_DeviceParams.DeviceName; } }
        public string AdapterName { get { return m_DeviceParams.DeviceString; } }
        public bool IsAttached { get { return (m_DeviceParams.StateFlags & DisplayDeviceParams.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) != 0; } }
        public bool IsPrimaryDisplay { get; set; }
        /// <summary>
        /// Null while the display has no mode, as an empty display has none.
        /// </summary>
        public DisplayMode CurrentDisplayMode { get; private set; }
        /// <summary>
        /// The stored result of DetectIsCaseDisplay, read through the IsCaseDisplay extension.
        /// </summary>
        internal bool IsCaseDisplayDetected { get { return m_IsCaseDisplay; } }

        public static int PrimaryDpi
        {
            get
            {
                Display primary = DisplayManager.PrimaryDisplay;
                return (primary != null && primary.IsAttached) ? primary.GetDPI() : 100;
            }
        }

        private Display() { }

        public static Display Empty()
        {
            return new Display();
        }

        /// <summary>
        /// Reads the device of that name; null when it is no display output, that is when Windows
        /// does not list it or it has neither a current nor a stored mode.
        /// </summary>
        public static Display Create(string deviceName)
        {
            var display = new Display();
            if (!display.Read(deviceName))
            {
                return null;
            }
            return display;
        }

        public void Update()
        {
            Read(DisplayName);
        }

        public void CopyFrom(ref Display other)
        {
            m_DeviceParams = other.m_DeviceParams;
            m_DevMode = other.m_DevMode;
            m_IsCaseDisplay = other.m_IsCaseDisplay;
            IsPrimaryDisplay = other.IsPrimaryDisplay;
            SetMode();
        }

        /// <summary>
        /// Marks an attached display as the case display when another display is attached and its
        /// mode is under 1280x720. Forced, the smallest attached display that is not primary is
        /// taken as well.
        /// </summary>
        public bool DetectIsCaseDisplay(bool force)
        {
            m_IsCaseDisplay = false;
            if (IsAttached && CurrentDisplayMode != null)
            {
                List<Display> attached = DisplayManager.AttachedDisplaysWhileUpdating.Where(d => d.CurrentDisplayMode != null).ToList();
                if (attached.Count > 1)
                {
                    m_IsCaseDisplay = CurrentDisplayMode.Width < CASE_DISPLAY_MAX_WIDTH || CurrentDisplayMode.Height < CASE_DISPLAY_MAX_HEIGHT;
                    if (!m_IsCaseDisplay && force && !IsPrimaryDisplay)
                    {
                        Display smallest = attached.Where(d => !d.IsPrimaryDisplay)
                            .OrderBy(d => (long)d.CurrentDisplayMode.Width * d.CurrentDisplayMode.Height).FirstOrDefault();
                        m_IsCaseDisplay = smallest != null && smallest.DisplayName == DisplayName;
                    }
                }
            }
            return m_IsCaseDisplay;
        }

        /// <summary>
        /// The display's scale in percent as Windows applies it; when that can't be read, its
        /// logical pixels per inch, 100 at 96; 100 when neither can be read.
        /// </summary>
        public int GetDPI()
        {
            if (UnifiedDisplayManager.DisplayDetails.TryGetDisplay(DisplayName, out var scaling, out _, out _) && scaling.Current > 0)
            {
                return (int)scaling.Current;
            }
            int dpi = 0;
            IntPtr hdc = IntPtr.Zero;
            try
            {
                hdc = CreateDC(null, DisplayName, null, IntPtr.Zero);
                if (hdc != IntPtr.Zero)
                {
                    dpi = GetDeviceCaps(hdc, LOGPIXELSX);
                }
            }
            catch
            {
            }
            finally
            {
                if (hdc != IntPtr.Zero)
                {
                    DeleteDC(hdc);
                }
            }
            return dpi > 0 ? (int)Math.Round(dpi * 100 / 96.0) : 100;
        }

        public float GetDPIDivisor()
        {
            return GetDPI() / 100.0f;
        }

        private bool Read(string deviceName)
        {
            DisplayDeviceParams deviceParams = DisplayDeviceParams.Empty;
            bool found = false;
            for (int index = 0; User32.EnumDisplayDevices(null, index, ref deviceParams, 0); ++index)
            {
                if (deviceParams.DeviceName == deviceName)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return false;
            }

            DevMode mode = DevMode.Empty;
            // A mode of zero width or height counts as no mode.
            if ((!User32.EnumDisplaySettings(deviceName, User32.ENUM_CURRENT_SETTINGS, ref mode) || mode.dmPelsWidth == 0 || mode.dmPelsHeight == 0) &&
                (!User32.EnumDisplaySettings(deviceName, User32.ENUM_REGISTRY_SETTINGS, ref mode) || mode.dmPelsWidth == 0 || mode.dmPelsHeight == 0))
            {
                return false;
            }
            // Windows fills in the driver's name; the kept mode carries the display's own.
            mode.dmDeviceName = deviceName;

            m_DeviceParams = deviceParams;
            m_DevMode = mode;
            IsPrimaryDisplay = (deviceParams.StateFlags & DisplayDeviceParams.DISPLAY_DEVICE_PRIMARY_DEVICE) != 0;
            SetMode();
            return true;
        }

        private void SetMode()
        {
            if (m_DevMode.dmPelsWidth == 0 || m_DevMode.dmPelsHeight == 0)
            {
                CurrentDisplayMode = null;
            }
            else if (CurrentDisplayMode == null)
            {
                CurrentDisplayMode = DisplayMode.Create(m_DevMode, DisplayName);
            }
            else
            {
                DisplayMode mode = DisplayMode.Create(m_DevMode, DisplayName);
                CurrentDisplayMode.CopyFrom(ref mode);
            }
        }
    }
}
