/*
 * Describes a file whose thumbnail is supplied from outside through IconImageSource. Its
 * property-change notice lets bound views show the image as soon as it is set. HasCustomRender is
 * false and CustomRender does nothing, so the image never comes from this class.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Framework.UI
{
    /// <summary>The thumbnail of a file, made by BinThumbnailGenerator.</summary>
    public class Thumbnail : IThumbnail, INotifyPropertyChanged
    {
        private ImageSource m_iconImageSource;

        public Thumbnail(string file, bool cacheThumbnails)
        {
            ThumbnailFile = file;
            CacheThumbnails = cacheThumbnails;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ThumbnailFile { get; private set; }
        public bool CacheThumbnails { get; private set; }
        public bool HasCustomRender { get { return false; } }

        public ImageSource IconImageSource
        {
            get { return m_iconImageSource; }
            set
            {
                m_iconImageSource = value;
                // Raised on every set, even when the value is the same, so bindings refresh each
                // time the image is assigned.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconImageSource"));
            }
        }

        public bool CustomRender(int width, int height)
        {
            return false;
        }
    }
}
