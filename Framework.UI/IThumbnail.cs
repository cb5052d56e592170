using System.Windows.Media;

namespace Framework.UI
{
    /// <summary>An item that BinThumbnailGenerator makes a thumbnail for.</summary>
    public interface IThumbnail
    {
        /// <summary>The file the thumbnail shows.</summary>
        string ThumbnailFile { get; }
        /// <summary>The thumbnail, set by the generator.</summary>
        ImageSource IconImageSource { get; set; }
        bool CacheThumbnails { get; }
        bool HasCustomRender { get; }
        /// <summary>Renders the item's own image into IconImageSource; true when it did.</summary>
        bool CustomRender(int width, int height);
    }
}
