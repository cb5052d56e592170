// Stand-in for the NDI runtime, a network video transport whose native library no registry serves.
// It sends nothing over the network: a sender keeps its name and a copy of the last video frame
// sent to it, and with clock_audio set, send_send_audio_v2 blocks for the length of the block, as
// the runtime does.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace NewTek
{
    public static partial class NDIlib
    {
        /// <summary>Asks the sender to make the timecode from its clock.</summary>
        public const long send_timecode_synthesize = long.MaxValue;

        public enum FourCC_type_e
        {
            FourCC_type_UYVY = 0x59565955,
            FourCC_type_UYVA = 0x41565955
        }

        public enum frame_format_type_e
        {
            frame_format_type_interleaved = 0,
            frame_format_type_progressive = 1
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct send_create_t
        {
            public IntPtr p_ndi_name;
            public IntPtr p_groups;
            [MarshalAs(UnmanagedType.U1)]
            public bool clock_video;
            [MarshalAs(UnmanagedType.U1)]
            public bool clock_audio;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct video_frame_v2_t
        {
            public int xres;
            public int yres;
            public FourCC_type_e FourCC;
            public int frame_rate_N;
            public int frame_rate_D;
            public float picture_aspect_ratio;
            public frame_format_type_e frame_format_type;
            public long timecode;
            public IntPtr p_data;
            public int line_stride_in_bytes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct audio_frame_v2_t
        {
            public int sample_rate;
            public int no_channels;
            public int no_samples;
            public long timecode;
            public IntPtr p_data;
            public int channel_stride_in_bytes;
        }

        /// <summary>A sender made by send_create.</summary>
        private class Sender
        {
            public string Name { get; set; }
            public bool ClockAudio { get; set; }
            /// <summary>The last frame sent, its header and a copy of its data.</summary>
            public video_frame_v2_t LastFrame { get; set; }
            public byte[] LastFrameData { get; set; }
        }

        private static readonly object m_Lock = new object();
        private static readonly Dictionary<IntPtr, Sender> m_Senders = new Dictionary<IntPtr, Sender>();
        private static long m_NextHandle = 1;

        public static bool initialize()
        {
            return true;
        }

        public static void destroy()
        {
        }

        /// <summary>Makes a sender of the given name; IntPtr.Zero when there is no name.</summary>
        public static IntPtr send_create(ref send_create_t create_settings)
        {
            if (create_settings.p_ndi_name == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            var bytes = new List<byte>();
            for (int i = 0; Marshal.ReadByte(create_settings.p_ndi_name, i) != 0; i++)
            {
                bytes.Add(Marshal.ReadByte(create_settings.p_ndi_name, i));
            }
            string name = System.Text.Encoding.UTF8.GetString(bytes.ToArray());
            if (string.IsNullOrEmpty(name))
            {
                return IntPtr.Zero;
            }
            lock (m_Lock)
            {
                IntPtr handle = new IntPtr(m_NextHandle++);
                m_Senders[handle] = new Sender() { Name = name, ClockAudio = create_settings.clock_audio };
                return handle;
            }
        }

        public static void send_destroy(IntPtr p_instance)
        {
            lock (m_Lock)
            {
                m_Senders.Remove(p_instance);
            }
        }

        /// <summary>The sender behind a handle; null once destroyed.</summary>
        private static Sender send_get(IntPtr p_instance)
        {
            lock (m_Lock)
            {
                m_Senders.TryGetValue(p_instance, out Sender sender);
                return sender;
            }
        }

        /// <summary>Keeps a copy of the frame: its lines, plus the alpha plane of a UYVA frame.</summary>
        public static void send_send_video_v2(IntPtr p_instance, ref video_frame_v2_t p_video_data)
        {
            Sender sender = send_get(p_instance);
            if (sender == null || p_video_data.p_data == IntPtr.Zero)
            {
                return;
            }
            int size = p_video_data.line_stride_in_bytes * p_video_data.yres;
            if (p_video_data.FourCC == FourCC_type_e.FourCC_type_UYVA)
            {
                size += p_video_data.xres * p_video_data.yres;
            }
            byte[] data = new byte[size];
            Marshal.Copy(p_video_data.p_data, data, 0, size);
            lock (m_Lock)
            {
                sender.LastFrame = p_video_data;
                sender.LastFrameData = data;
            }
        }

        /// <summary>With clock_audio, blocks for the block's length, no_samples / sample_rate.</summary>
        public static void send_send_audio_v2(IntPtr p_instance, ref audio_frame_v2_t p_audio_data)
        {
            Sender sender = send_get(p_instance);
            if (sender == null || !sender.ClockAudio || p_audio_data.sample_rate <= 0)
            {
                return;
            }
            Thread.Sleep(TimeSpan.FromSeconds((double)p_audio_data.no_samples / p_audio_data.sample_rate));
        }
    }
}
