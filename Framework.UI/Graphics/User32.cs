using System;
using System.Runtime.InteropServices;

namespace Framework.UI.Graphics
{
    /// <summary>
    /// The user32 display calls that the display classes make.
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// Mode number that asks EnumDisplaySettings for the mode in use now.
        /// </summary>
        public const int ENUM_CURRENT_SETTINGS = -1;
        /// <summary>
        /// Mode number that asks EnumDisplaySettings for the mode stored in the registry.
        /// </summary>
        public const int ENUM_REGISTRY_SETTINGS = -2;

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern bool EnumDisplayDevices(string lpDevice, int iDevNum, ref DisplayDeviceParams lpDisplayDevice, int dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DevMode devMode);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern int ChangeDisplaySettingsEx(string lpszDeviceName, ref DevMode lpDevMode, IntPtr hwnd, ChangeDisplaySettingsFlags dwflags, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, MonitorOptions dwFlags);
    }

    /// <summary>
    /// The Win32 DEVMODE structure, display fields of its unions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DevMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        public int dmPositionX;
        public int dmPositionY;
        public int dmDisplayOrientation;
        public int dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;

        /// <summary>
        /// A cleared mode with its size field set, ready to be passed to Windows.
        /// </summary>
        public static DevMode Empty
        {
            get { return new DevMode() { dmSize = (short)Marshal.SizeOf(typeof(DevMode)), dmDeviceName = string.Empty, dmFormName = string.Empty }; }
        }

        /// <summary>
        /// Copies every field of other into this mode.
        /// </summary>
        public void Copy(ref DevMode other)
        {
            this = other;
        }
    }

    /// <summary>
    /// The Win32 DISPLAY_DEVICE structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DisplayDeviceParams
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;

        public const int DISPLAY_DEVICE_ATTACHED_TO_DESKTOP = 0x1;
        public const int DISPLAY_DEVICE_PRIMARY_DEVICE = 0x4;

        public static DisplayDeviceParams Empty
        {
            get { return new DisplayDeviceParams() { cb = Marshal.SizeOf(typeof(DisplayDeviceParams)) }; }
        }
    }

    /// <summary>
    /// The Win32 RECT structure, with its size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MonitorRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int Width { get { return Right - Left; } }
        public int Height { get { return Bottom - Top; } }
    }

    /// <summary>
    /// The Win32 MONITORINFO structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MONITORINFO
    {
        public int cbSize;
        public MonitorRect Monitor;
        public MonitorRect WorkArea;
        public int Flags;

        public static MONITORINFO Empty
        {
            get { return new MONITORINFO() { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) }; }
        }
    }

    public enum MonitorOptions : uint
    {
        MONITOR_DEFAULTTONULL = 0,
        MONITOR_DEFAULTTOPRIMARY = 1,
        MONITOR_DEFAULTTONEAREST = 2
    }

    [Flags]
    public enum ChangeDisplaySettingsFlags : uint
    {
        CDS_UPDATEREGISTRY = 0x00000001,
        CDS_SET_PRIMARY = 0x00000010,
        CDS_NORESET = 0x10000000,
        CDS_RESET = 0x40000000
    }

    /// <summary>
    /// Colour depth of a mode, in bits per pixel.
    /// </summary>
    public enum PixelFormat
    {
        Unknown = 0,
        Bpp8 = 8,
        Bpp16 = 16,
        Bpp24 = 24,
        Bpp32 = 32
    }

    /// <summary>
    /// The DMDO rotation values.
    /// </summary>
    public enum DisplayOrientation
    {
        Default = 0,
        Rotated_90 = 1,
        Rotated_180 = 2,
        Rotated_270 = 3
    }
}
