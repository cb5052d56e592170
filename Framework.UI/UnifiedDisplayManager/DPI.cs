namespace Framework.UI.UnifiedDisplayManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Structures;

    /// <summary>
    /// A supported DPI value for all supported Operating Systems.
    /// 
    /// <para>It is important to understand that the current support for multiple monitors which have different DPI settings
    /// is limited to Creators update and above.</para>
    /// <para>This means that when using windows versions that do not support multiple monitor DPI awareness you will only have
    /// one supported DPI for the display Collection.</para>
    /// </summary>
    public class DPI
    {
        /// <summary>
        /// 100%...
        /// </summary>
        public static readonly DPI DPI_100 = new DPI(100);

        /// <summary>
        /// ...125%
        /// </summary>
        public static readonly DPI DPI_125 = new DPI(125);

        /// <summary>
        /// ...150%
        /// </summary>
        public static readonly DPI DPI_150 = new DPI(150);

        /// <summary>
        /// ...175%
        /// </summary>
        public static readonly DPI DPI_175 = new DPI(175);

        /// <summary>
        /// ...200%
        /// </summary>
        public static readonly DPI DPI_200 = new DPI(200);

        /// <summary>
        /// ...225%
        /// </summary>
        public static readonly DPI DPI_225 = new DPI(225);

        /// <summary>
        /// ...250%
        /// </summary>
        public static readonly DPI DPI_250 = new DPI(250);

        /// <summary>
        /// ...300%
        /// </summary>
        public static readonly DPI DPI_300 = new DPI(300);

        /// <summary>
        /// ...400%
        /// </summary>
        public static readonly DPI DPI_400 = new DPI(400);

        /// <summary>
        /// ...450%
        /// </summary>
        public static readonly DPI DPI_450 = new DPI(450);

        /// <summary>
        /// ...500%
        /// </summary>
        public static readonly DPI DPI_500 = new DPI(500);

        /// <summary>
        /// Gets the number of <see cref="DPI"/> entries supported by all versions of Windows in use.
        /// </summary>
        public static int Count { get { return typeof(DPI).GetFields(BindingFlags.Static | BindingFlags.Public).Where(x => x.Name.StartsWith("DPI_")).Count(); } }

        /// <summary>
        /// Gets the scaling percentage of this <see cref="DPI"/> entry.
        /// </summary>
        public uint Value { get; }

        /// <summary>
        /// The constructor is private, so the only instances are the static DPI_ fields. Value is a
        /// scaling percentage, not dots per inch.
        /// </summary>
        private DPI(uint dpi)
        {
            this.Value = dpi;
        }

        /// <summary>
        /// The index follows the order in which the fields are returned by reflection. It throws if
        /// the index is out of range.
        /// </summary>
        public static DPI Map(int index)
        {
            return (DPI)typeof(DPI).GetFields(BindingFlags.Static | BindingFlags.Public).Where(x => x.Name.StartsWith("DPI_")).ToArray()[index].GetValue(null);
        }

        public static List<DPI> GetValidDPIs()
        {
            return typeof(DPI).GetFields(BindingFlags.Static | BindingFlags.Public).Where(x => x.Name.StartsWith("DPI_")).Select(x => x.GetValue(null)).Cast<DPI>().ToList();
        }

        public static DPI DPIFromDPI_SCALING_INFO(DPI_SCALING_INFO sinfo)
        {
            // A current value that is not one of the listed levels maps to 100%.
            DPI val = typeof(DPI).GetFields(BindingFlags.Static | BindingFlags.Public).Where(x => x.Name.StartsWith("DPI_")).Select(x => x.GetValue(null)).Cast<DPI>().SingleOrDefault(x => x.Value == sinfo.Current);
            if (val == null) {
                return DPI_100; 
            }
            return val; 
        }

        public static DPI DPIFromUINT(uint val)
        {
            try
            {
                // Returns null for values that are not listed, for example 175 is found but 350 is
                // not.
                return typeof(DPI).GetFields(BindingFlags.Static | BindingFlags.Public).Where(x => x.Name.StartsWith("DPI_")).Select(x => x.GetValue(null)).Cast<DPI>().SingleOrDefault(x => x.Value == val);
            }
            catch
            {
                return null;
            }
        }

        public static DPI ScaleBackOnce(DPI dpi)
        {
            List<FieldInfo> fields = typeof(DPI).GetFields(BindingFlags.Static | BindingFlags.Public).Where(x => x.Name.StartsWith("DPI_")).ToList();
            FieldInfo value = fields.Single(x => ((DPI)x.GetValue(null)).Value == dpi.Value);
            try
            {
                // The step-down follows field order. At the first level the index is -1, which
                // throws, and 100% is returned instead.
                return (DPI)fields.ToArray()[fields.IndexOf(value) - 1].GetValue(null);
            }
            catch (Exception)
            {
            }
            return DPI_100;
        }
    }
}
