/*
 * Wraps a DevMode and exposes the display geometry the rest of the code reads. Top, Left, Width
 * and Height come from the DevMode, with width and height swapped for orientations other than
 * Default and Rotated_180. Bounds is computed when the object is built and again on CopyFrom.
 * Create also reduces width:height to lowest terms through the LCM and GCD helpers, which
 * FriendlyName uses. SortComparer gives an ascending ordering.
 */
using System;
using System.Collections.Generic;

namespace Framework.UI.Graphics
{
	public class DisplayMode
	{
		public string DisplayName { get; private set; }
        /// <summary>
        /// For example, 1920x1200 reduces to 8:5 and shows as "1920x1200, 16:10". 1280x1024 reduces
        /// to 5:4, which is not in the table, so it shows as "1280x1024".
        /// </summary>
        public string FriendlyName
        {
            get
            {
                string format = string.Format("{0}:{1}", AspectRatioX, AspectRatioY);
                return string.Format("{0}x{1}{2}", Width, Height, (DefinedAspectRatios.ContainsKey(format) == true) ? ", " + DefinedAspectRatios[format] : string.Empty);
            }
        }
		public int Top { get { return DevMode.dmPositionY; } }
		public int Left { get { return DevMode.dmPositionX; } }
		public int Right { get { return Left + Width; } }
		public int Bottom { get { return Top + Height; } }
		/// <summary>
		/// Any orientation other than Default or Rotated_180 reads dmPelsHeight as the width, and
		/// Height mirrors this.
		/// </summary>
		public int Width
		{
			get
			{
				if (Orientation == DisplayOrientation.Default || Orientation == DisplayOrientation.Rotated_180)
				{
					return DevMode.dmPelsWidth;
				}
				else
				{
					return DevMode.dmPelsHeight;
				}
			}
		}
		public int Height
		{
			get
			{
				if (Orientation == DisplayOrientation.Default || Orientation == DisplayOrientation.Rotated_180)
				{
					return DevMode.dmPelsHeight;
				}
				else
				{
					return DevMode.dmPelsWidth;
				}
			}
		}
		/// <summary>
		/// Refresh rate in hertz
		/// </summary>
		public int Frequency { get { return DevMode.dmDisplayFrequency; } }
		public float AspectRatio { get { return ((float)Width) / Height; } }
		public int AspectRatioX { get; private set; }
		public int AspectRatioY { get; private set; }
		public PixelFormat PixelFormat { get { return (PixelFormat)DevMode.dmBitsPerPel; } }
		public DisplayOrientation Orientation { get { return (DisplayOrientation)DevMode.dmDisplayOrientation; } }

		/// <summary>
		/// A snapshot from construction or CopyFrom; it is not recomputed when the DevMode field is
		/// changed directly.
		/// </summary>
		public System.Drawing.Rectangle Bounds { get; private set; }

        internal DevMode DevMode;

        private DisplayMode(DevMode mode)
		{
			DevMode = mode;
			Bounds = new System.Drawing.Rectangle(Left, Top, Width, Height);
		}
        /// <summary>
        /// Takes the source's DevMode through DevMode.Copy, along with its ratio parts and name,
        /// then rebuilds Bounds from the source's geometry.
        /// </summary>
        public void CopyFrom(ref DisplayMode mode)
        {
            var tempMode = mode.DevMode;
            DevMode.Copy(ref tempMode);
            AspectRatioX = mode.AspectRatioX;
            AspectRatioY = mode.AspectRatioY;
            DisplayName = mode.DisplayName;
            Bounds = new System.Drawing.Rectangle(mode.Left, mode.Top, mode.Width, mode.Height);
        }
		#region StaticMethods

		/// <summary>
		/// Ascending by width, then height, then pixel format, then frequency. Returns 0 only when
		/// all four are equal.
		/// </summary>
		public static int SortComparer(DisplayMode lhs, DisplayMode rhs)
		{
			if (lhs.Width > rhs.Width)
				return 1;
			else if (lhs.Width < rhs.Width)
				return -1;

			if (lhs.Height > rhs.Height)
				return 1;
			else if (lhs.Height < rhs.Height)
				return -1;

			if (lhs.PixelFormat > rhs.PixelFormat)
				return 1;
			else if (lhs.PixelFormat < rhs.PixelFormat)
				return -1;

			if (lhs.Frequency > rhs.Frequency)
				return 1;
			else if (lhs.Frequency < rhs.Frequency)
				return -1;

			return 0;
		}

		public static int ReverseSortComparer(DisplayMode lhs, DisplayMode rhs)
		{
			return -SortComparer(lhs, rhs);
		}

        /// <summary>
        /// For example, 1920x1080: GCD 120, LCM 16*1080 = 17280, so AspectRatioX is 17280/1080 = 16
        /// and AspectRatioY is 17280/1920 = 9. A zero width or height throws from
        /// GreatestCommonDivisor.
        /// </summary>
        internal static DisplayMode Create(DevMode mode, string name)
        {
            var displayMode = new DisplayMode(mode);
            displayMode.DisplayName = name;
            int lcm = LowestCommonMultiple(displayMode.Width, displayMode.Height);                        
            displayMode.AspectRatioX = lcm / displayMode.Height;
            displayMode.AspectRatioY = lcm / displayMode.Width;
            return displayMode;
        }

		private static int LowestCommonMultiple(int val1, int val2)
		{
			try
			{
				int absVal1 = System.Math.Abs(val1);
				int absVal2 = System.Math.Abs(val2);

				// Divides before multiplying to keep the intermediate small; checked raises
				// OverflowException if the product still exceeds int.
				return checked((absVal1 / GreatestCommonDivisor(absVal1, absVal2)) * absVal2);
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Euclid's algorithm with a shortcut when one value divides the other; zero throws. For
		/// example, 1920 and 1080 give remainders 840, 240 and 120, then 0, so the result is 120.
		/// </summary>
		private static int GreatestCommonDivisor(int val1, int val2)
		{
			if (val1 == 0 || val2 == 0)
			{
				throw new System.ArgumentOutOfRangeException();
			}

			int absVal1 = System.Math.Abs(val1);
			int absVal2 = System.Math.Abs(val2);

			int shiftValue = 1;

			try
			{
				//Determine quickly if one value is divisible by the other
				if (absVal1 == absVal2 || (absVal2 > absVal1 && absVal2 % absVal1 == 0))
				{
					return absVal1;
				}
				else if (absVal1 > absVal2 && absVal1 % absVal2 == 0)
				{
					return absVal2;
				}

				//Loop While the remainder is not zero take the remainder of 'absVal1 % absVal2' set 'absVal2' to 'absVal1'
				//set 'absVal1' to 'remainder'
				while (absVal2 != 0)
				{
					shiftValue = absVal2;
					absVal2 = absVal1 % absVal2;
					absVal1 = shiftValue;
				}

				return shiftValue;
			}
			catch
			{
				throw;
			}
		}
		#endregion
		/// <summary>
		/// Keys are reduced ratios as Create computes them, and values are the labels shown; 8:5 is
		/// displayed as 16:10.
		/// </summary>
		private static Dictionary<string, string> DefinedAspectRatios = new Dictionary<string, string>()
				{
					{ "4:3", "4:3" },
					{ "8:5", "16:10" },
					{ "16:9", "16:9" }
				};
    }
}
