namespace Framework.UI.UnifiedDisplayManager.Structures
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// DPI_Scaling_info is a Windows 10 1703 (Creators Update) type that supplies information about the Scaling for a particular Monitor.
    /// These values are all read only.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DPI_SCALING_INFO
    {
        /// <summary>
        /// Specifies the Minimum recommended DPI value for the associated Monitor.
        /// </summary>
        public uint Minimum;

        /// <summary>
        /// Specifies the Maximum recommended DPI value for associated Monitor.
        /// </summary>
        public uint Maximum;

        /// <summary>
        /// Specifies the Current DPI value for associated Monitor.
        /// </summary>
        public uint Current;

        /// <summary>
        /// Specifies the Recommended DPI value for associated Monitor.
        /// </summary>
        public uint Recommended;

        /// <summary>
        /// Creates a new instance for DPI_Scaling_Info from a custom source.
        /// <para>This method should only be used by classes involved with the Display management API-ish stuffs.</para>
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="current"></param>
        /// <param name="recommended"></param>
        public DPI_SCALING_INFO(uint min = 100, uint max = 100, uint current = 100, uint recommended = 100)
        {
            // Every argument defaults to 100, so the parameterless form describes a monitor fixed
            // at 100% scaling.
            this.Minimum = min;
            this.Maximum = max;
            // Current is the value DPI.DPIFromDPI_SCALING_INFO matches against the listed levels.
            this.Current = current;
            this.Recommended = recommended;
        }
    }
}
