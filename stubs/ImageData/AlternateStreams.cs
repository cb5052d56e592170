// Stand-in for the product's image-data library (outside code that can't be had): reads the
// thumbnail that a file keeps in its NTFS alternate stream "file:thumbnail". Off Windows that
// stream is a plain file of that name.
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ImageData
{
    public static class AlternateStreams
    {
        private const string STREAM_NAME = "thumbnail";

        public static bool HasWelledexThumbnail(string file)
        {
            try
            {
                return File.Exists(file + ":" + STREAM_NAME);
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
                using (var stream = new FileStream(file + ":" + STREAM_NAME, FileMode.Open, FileAccess.Read))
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
