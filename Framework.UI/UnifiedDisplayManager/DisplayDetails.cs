/*
 * Reads the active display paths once when the class is first used, and again on each Refresh.
 * Each path's GDI device name is stored in a list, with the path's source and target identifiers
 * in matching lists at the same index. TryGetDisplay finds a name in that list under the lock. It
 * then asks Windows for that source's relative DPI steps and maps them onto the DPI step list. A
 * refresh that fails keeps the earlier lists.
 */
namespace Framework.UI.UnifiedDisplayManager
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Structures;

    /// <summary>
    /// The active display paths as QueryDisplayConfig reports them: for each, the GDI device name of
    /// its source, its source and target identifiers, and its DPI scaling. Any failure sets Faulted.
    /// </summary>
    public static class DisplayDetails
    {
        /// <summary>
        /// The buffer-size call and the query both use this flag, so the counts from the first call
        /// fit the query's arrays.
        /// </summary>
        private const uint QDC_ONLY_ACTIVE_PATHS = 0x2;
        /// <summary>
        /// Request type that fills viewGdiDeviceName, the name used to match a path to a GDI
        /// display such as the ones EnumDisplayDevices lists.
        /// </summary>
        private const int DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1;
        /// <summary>
        /// The request for a source's DPI scale, answered in steps relative to the recommended one.
        /// </summary>
        private const int DISPLAYCONFIG_DEVICE_INFO_GET_DPI_SCALE = -3;

        /// <summary>
        /// These sequential structs are passed to Windows as they are, so their field order and
        /// sizes must match the native definitions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public int outputTechnology;
            public int rotation;
            public int scaling;
            public uint refreshRateNumerator;
            public uint refreshRateDenominator;
            public int scanLineOrdering;
            public int targetAvailable;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public uint flags;
        }

        /// <summary>
        /// Only the header of a mode is read; the six longs hold the 48-byte union.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_MODE_INFO
        {
            public int infoType;
            public uint id;
            public LUID adapterId;
            public ulong mode0, mode1, mode2, mode3, mode4, mode5;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public int type;
            public uint size;
            public LUID adapterId;
            public uint id;
        }

        /// <summary>
        /// The device info call writes wide characters, so this struct marshals as Unicode, unlike
        /// the Ansi structs used with EnumDisplayDevices; the name buffer holds 32 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string viewGdiDeviceName;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_SOURCE_DPI_SCALE_GET
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public int minScaleRel;
            public int curScaleRel;
            public int maxScaleRel;
        }

        [DllImport("user32.dll")]
        private static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        [DllImport("user32.dll")]
        private static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathArray,
            ref uint numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        [DllImport("user32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME requestPacket);

        [DllImport("user32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DPI_SCALE_GET requestPacket);

        /// <summary>
        /// Guards the three parallel lists: entry i of each one describes the same active path.
        /// </summary>
        private static readonly object m_Lock = new object();
        private static List<string> m_Names = new List<string>();
        private static List<SourceInfo> m_Sources = new List<SourceInfo>();
        private static List<TargetInfo> m_Targets = new List<TargetInfo>();

        public static bool Faulted { get; private set; }

        /// <summary>
        /// Runs once before the first use of any member, so TryGetDisplay has data without an
        /// explicit Refresh; if this fails, the lists stay empty and Faulted is true.
        /// </summary>
        static DisplayDetails()
        {
            Refresh();
        }

        /// <summary>
        /// Reads the active display paths again.
        /// </summary>
        public static void Refresh()
        {
            // The lists are built in locals and swapped in only after every path is read, so an
            // early return keeps the previous lists and a reader never sees a partial set.
            var names = new List<string>();
            var sources = new List<SourceInfo>();
            var targets = new List<TargetInfo>();
            try
            {
                if (GetDisplayConfigBufferSizes(QDC_ONLY_ACTIVE_PATHS, out uint numPaths, out uint numModes) != 0)
                {
                    Faulted = true;
                    return;
                }
                var paths = new DISPLAYCONFIG_PATH_INFO[numPaths];
                var modes = new DISPLAYCONFIG_MODE_INFO[numModes];
                // QueryDisplayConfig can lower numPaths to the number of entries it filled, and
                // the loop below uses that updated count.
                if (QueryDisplayConfig(QDC_ONLY_ACTIVE_PATHS, ref numPaths, paths, ref numModes, modes, IntPtr.Zero) != 0)
                {
                    Faulted = true;
                    return;
                }
                for (int i = 0; i < numPaths; i++)
                {
                    // The header chooses the source by adapter and id; size must be this struct's
                    // marshaled size so Windows knows how much it may write.
                    var request = new DISPLAYCONFIG_SOURCE_DEVICE_NAME();
                    request.header.type = DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME;
                    request.header.size = (uint)Marshal.SizeOf(typeof(DISPLAYCONFIG_SOURCE_DEVICE_NAME));
                    request.header.adapterId = paths[i].sourceInfo.adapterId;
                    request.header.id = paths[i].sourceInfo.id;
                    if (DisplayConfigGetDeviceInfo(ref request) != 0)
                    {
                        Faulted = true;
                        return;
                    }
                    names.Add(request.viewGdiDeviceName);
                    sources.Add(new SourceInfo(paths[i].sourceInfo.adapterId, paths[i].sourceInfo.id));
                    targets.Add(new TargetInfo(paths[i].targetInfo.adapterId, paths[i].targetInfo.id));
                }
                // Only a full, successful read clears Faulted; a later failed lookup can set it
                // again.
                Faulted = false;
            }
            catch (Exception)
            {
                Faulted = true;
                return;
            }
            lock (m_Lock)
            {
                m_Names = names;
                m_Sources = sources;
                m_Targets = targets;
            }
        }

        /// <summary>
        /// Looks up the display whose GDI device name is given, such as "\\.\DISPLAY1"; false when
        /// no active path has that name or its scale can't be read.
        /// </summary>
        public static bool TryGetDisplay(string gdiDeviceName, out DPI_SCALING_INFO scaling, out SourceInfo source, out TargetInfo target)
        {
            // Set before any lookup so that callers still get 100 when the result is false.
            scaling = new DPI_SCALING_INFO(100);
            lock (m_Lock)
            {
                // IndexOf matches the name exactly and is case-sensitive. The source and target
                // are copied under the lock, and the slower device query below runs outside it.
                int index = m_Names.IndexOf(gdiDeviceName);
                source = index < 0 ? null : m_Sources[index];
                target = index < 0 ? null : m_Targets[index];
            }
            if (source == null)
            {
                return false;
            }
            try
            {
                var request = new DISPLAYCONFIG_SOURCE_DPI_SCALE_GET();
                request.header.type = DISPLAYCONFIG_DEVICE_INFO_GET_DPI_SCALE;
                request.header.size = (uint)Marshal.SizeOf(typeof(DISPLAYCONFIG_SOURCE_DPI_SCALE_GET));
                request.header.adapterId = source.SourceAID;
                request.header.id = source.SourceID;
                if (DisplayConfigGetDeviceInfo(ref request) != 0)
                {
                    Faulted = true;
                    return false;
                }
                // The steps count from the recommended scale, which sits minScaleRel steps above
                // the lowest one, 100%.
                int recommended = Math.Abs(request.minScaleRel);
                // Indexes are clamped to the DPI step list. For example, minScaleRel -2,
                // curScaleRel 1 and maxScaleRel 3 give recommended index 2, current index 3 and
                // highest index 5 when last is at least 5. The lowest index is always 0, and a
                // negative current sum is raised to 0.
                int last = DPI.Count - 1;
                scaling = new DPI_SCALING_INFO(
                    DPI.Map(0).Value,
                    DPI.Map(Math.Min(last, recommended + request.maxScaleRel)).Value,
                    DPI.Map(Math.Max(0, Math.Min(last, recommended + request.curScaleRel))).Value,
                    DPI.Map(Math.Min(last, recommended)).Value);
                return true;
            }
            catch (Exception)
            {
                // Any exception from marshaling or the call gives false with Faulted set, and
                // scaling keeps its default of 100.
                Faulted = true;
                return false;
            }
        }
    }
}
