/*
 * Forwards one color conversion call, with its source, destination and alpha buffers, strides,
 * image size and color space, to one of two native entry points.
 */
using System;
using System.Runtime.CompilerServices;

namespace Application_Network_TestPatterns;

#region CONVERSION_FUNCTIONS
public class ProcessingFX
{
    public static void color_conversion_bgra_uyvy(IntPtr p_src_bgra, int src_bgra_stride, IntPtr p_dst_uyvy, int dst_uyvy_stride, IntPtr p_dst_alpha, int dst_alpha_stride, int xres, int yres, int color_space)
    {
        // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so exactly one entry point
        // is called.
        if (IntPtr.Size == 8)  // 64bit code
            UnsafeNativeMethods.color_conversion_bgra_uyvy_a_64(p_src_bgra, src_bgra_stride, p_dst_uyvy, dst_uyvy_stride, p_dst_alpha, dst_alpha_stride, xres, yres, color_space);
        else  // 32bit code
            UnsafeNativeMethods.color_conversion_bgra_uyvy_a_32(p_src_bgra, src_bgra_stride, p_dst_uyvy, dst_uyvy_stride, p_dst_alpha, dst_alpha_stride, xres, yres, color_space);
    }
}
#endregion //CONVERSION_FUNCTIONS
