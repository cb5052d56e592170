// Stand-in for the product's image-data library (outside code that can't be had): reads the
// thumbnail that a file keeps in its NTFS alternate stream "file:thumbnail", opened on Windows
// through the device form of the path. Off Windows that stream is a plain file of that name.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ImageData
{
    public static class AlternateStreams
    {
        private const string STREAM_NAME = "thumbnail";

        /// <summary>
        /// .NET Framework refuses a second ':' in a path unless it is a device path (\\?\...).
        /// </summary>
        private static string StreamPath(string file)
        {
            string prefix = Environment.OSVersion.Platform == PlatformID.Win32NT ? @"\\?\" + Path.GetFullPath(file) : file;
            return prefix + ":" + STREAM_NAME;
        }

        public static bool HasWelledexThumbnail(string file)
        {
            try
            {
                return File.Exists(StreamPath(file));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static ImageSource LoadWelledexThumbnail(string file)
        {
            try
            {
                using (var stream = new FileStream(StreamPath(file), FileMode.Open, FileAccess.Read))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
