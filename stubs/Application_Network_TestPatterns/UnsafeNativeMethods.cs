// Stand-in for the native colour-conversion library that ProcessingFX calls (outside code that
// can't be had): BGRA rows become UYVY 4:2:2 plus a separate alpha plane, in video range, with
// BT.709 luma coefficients when color_space is 709 and BT.601 otherwise.
using System;
using System.Runtime.InteropServices;

namespace Application_Network_TestPatterns
{
    public static class UnsafeNativeMethods
    {
        public static void color_conversion_bgra_uyvy_a_64(IntPtr p_src_bgra, int src_bgra_stride, IntPtr p_dst_uyvy, int dst_uyvy_stride, IntPtr p_dst_alpha, int dst_alpha_stride, int xres, int yres, int color_space)
        {
            Convert(p_src_bgra, src_bgra_stride, p_dst_uyvy, dst_uyvy_stride, p_dst_alpha, dst_alpha_stride, xres, yres, color_space);
        }

        public static void color_conversion_bgra_uyvy_a_32(IntPtr p_src_bgra, int src_bgra_stride, IntPtr p_dst_uyvy, int dst_uyvy_stride, IntPtr p_dst_alpha, int dst_alpha_stride, int xres, int yres, int color_space)
        {
            Convert(p_src_bgra, src_bgra_stride, p_dst_uyvy, dst_uyvy_stride, p_dst_alpha, dst_alpha_stride, xres, yres, color_space);
        }

        private static void Convert(IntPtr p_src_bgra, int src_bgra_stride, IntPtr p_dst_uyvy, int dst_uyvy_stride, IntPtr p_dst_alpha, int dst_alpha_stride, int xres, int yres, int color_space)
        {
            double kr = color_space == 709 ? 0.2126 : 0.299;
            double kb = color_space == 709 ? 0.0722 : 0.114;
            var src = new byte[xres * 4];
            var uyvy = new byte[((xres + 1) / 2) * 4];
            var alpha = new byte[xres];
            for (int y = 0; y < yres; y++)
            {
                Marshal.Copy(p_src_bgra + y * src_bgra_stride, src, 0, src.Length);
                for (int x = 0; x < xres; x += 2)
                {
                    // An odd last pixel is paired with itself.
                    int x1 = Math.Min(x + 1, xres - 1);
                    double y0 = Luma(src, x, kr, kb), y1 = Luma(src, x1, kr, kb);
                    double r = (src[x * 4 + 2] + src[x1 * 4 + 2]) / 510.0;
                    double b = (src[x * 4] + src[x1 * 4]) / 510.0;
                    double luma = (y0 + y1) / 2;
                    uyvy[x * 2] = Clamp(128 + 224 * (b - luma) / (2 * (1 - kb)));
                    uyvy[x * 2 + 1] = Clamp(16 + 219 * y0);
                    uyvy[x * 2 + 2] = Clamp(128 + 224 * (r - luma) / (2 * (1 - kr)));
                    uyvy[x * 2 + 3] = Clamp(16 + 219 * y1);
                    alpha[x] = src[x * 4 + 3];
                    alpha[x1] = src[x1 * 4 + 3];
                }
                Marshal.Copy(uyvy, 0, p_dst_uyvy + y * dst_uyvy_stride, Math.Min(uyvy.Length, dst_uyvy_stride));
                Marshal.Copy(alpha, 0, p_dst_alpha + y * dst_alpha_stride, xres);
            }
        }

        /// <summary>Luma of one BGRA pixel, from 0 to 1.</summary>
        private static double Luma(byte[] bgra, int x, double kr, double kb)
        {
            return (kr * bgra[x * 4 + 2] + (1 - kr - kb) * bgra[x * 4 + 1] + kb * bgra[x * 4]) / 255.0;
        }

        private static byte Clamp(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
