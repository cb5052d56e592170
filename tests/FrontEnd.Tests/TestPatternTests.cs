/*
 * Checks the test pattern embedded in the ProcessingFX assembly. There must be exactly one .yuv.gz
 * resource, named as the window expects and with its .png icon. It must decompress to one
 * 1920x1080 frame.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Application_Network_TestPatterns;
using Xunit;

namespace FrontEnd.Tests
{
    public class TestPatternTests
    {
        [Fact]
        public void BuiltInPatternIsOneHdUyvyFrameWithItsIcon()
        {
            Assembly assembly = typeof(ProcessingFX).Assembly;
            string[] names = assembly.GetManifestResourceNames();
            // Single throws if there are no .yuv.gz resources or more than one.
            string pattern = names.Single(n => n.EndsWith(".yuv.gz"));
            // The window lists a pattern by the last dotted part of its name, and only with an icon.
            Assert.EndsWith(".NDI.yuv.gz", pattern);
            Assert.Contains(names, n => n.EndsWith(".NDI.png"));

            using (Stream stream = assembly.GetManifestResourceStream(pattern))
            using (var zip = new GZipStream(stream, CompressionMode.Decompress))
            using (var frame = new MemoryStream())
            {
                zip.CopyTo(frame);
                // UYVY packs 2 bytes per pixel, so one 1920x1080 frame is 1920 * 1080 * 2 =
                // 4,147,200 bytes.
                Assert.Equal(1920 * 1080 * 2, frame.Length);
            }
        }
    }
}
