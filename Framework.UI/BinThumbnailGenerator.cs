/*
 * Generates thumbnail images for IThumbnail items on one background thread, taking them in the
 * order they were queued. Add puts items on a blocking queue, and ThreadProc takes them one at a
 * time and passes them to MakeThumbnail. MakeThumbnail tries each source in turn: the shared
 * cache, the item's own custom render, an alternate stream on the file, a direct bitmap load, and
 * finally an external generator process. A result is frozen and set as the item's IconImageSource,
 * and it is also stored in a size-capped cache keyed by file name when the item allows caching.
 * The worker loop ends once the application's Exit event has set the exit flag and the next Take
 * returns.
 */
using ImageData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Framework.UI
{
    /// <summary>Class for generating Thumbnails</summary>
    public class BinThumbnailGenerator
    {
        /// <summary>Gets the singleton instance of this class</summary>
        public static BinThumbnailGenerator Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists, and the inner check
                // keeps two racing threads from each creating one.
                if (m_instance == null)
                {
                    lock (m_InstanceCreationLock)
                    {
                        if (m_instance == null)
                        {
                            m_instance = new BinThumbnailGenerator();
                        }
                    }
                }

                return m_instance;
            }
        }

        /// <summary>
        /// The generator executable is expected in the same folder as this assembly.
        /// </summary>
        private static string generatorExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Application.ThumbnailGenerator.x64.exe");
        /// <summary>
        /// Keys are ThumbnailFile strings and values are ImageSource objects. Insertion order
        /// decides which entry is evicted first.
        /// </summary>
        private static OrderedDictionary _cachedImages = new OrderedDictionary();
        /// <summary>
        /// When a 301st entry is added, the oldest one is dropped.
        /// </summary>
        private const int MAX_IMAGE_CACHE = 300;
        /// <summary>
        /// The width is passed only to CustomRender, while the height also sets decode size and the
        /// external generator's argument.
        /// </summary>
        private const int ICON_X_RES = 210;
        private const int ICON_Y_RES = 118;
        private static BinThumbnailGenerator m_instance = null;
        private static object m_InstanceCreationLock = new object();
        /// <summary>
        /// The queue has no capacity limit, so Add never blocks.
        /// </summary>
        private BlockingCollection<IThumbnail> _binThumbnailItems = new BlockingCollection<IThumbnail>();
        /// <summary>
        /// The flag is set by the application's Exit handler and read by the worker thread between
        /// items.
        /// </summary>
        private bool exit = false;

        private BinThumbnailGenerator()
        {
            NetUtilities.BeginInvokeIfNecessary(new Action(() =>
            {
                Application.Current.Exit += new System.Windows.ExitEventHandler((a, b) => { exit = true; });
            }));
            // A background thread does not keep the process alive after the application exits.
            var thread = new Thread(new ParameterizedThreadStart(ThreadProc)) { IsBackground = true, Name = "UI:BinThumbnailGeneratorThread" };
            thread.Start();
        }

        /// <summary>Adds a thumbnail to be generated.</summary>
        public bool Add(IThumbnail dataItem)
        {
            // Items with no file to thumbnail are refused with false.
            if (dataItem == null || string.IsNullOrEmpty(dataItem.ThumbnailFile)) return false;
            try
            {
                // An item already waiting in the queue is not added twice. One the worker has
                // already taken can be queued again.
                if (_binThumbnailItems.Contains(dataItem) == false) _binThumbnailItems.Add(dataItem);
            }
            catch (OperationCanceledException)
            {
                _binThumbnailItems.CompleteAdding();
                return false;
            }
            catch
            {
                // Any other failure, such as adding after CompleteAdding, is reported as false.
                return false;
            }
            return true;
        }

        private void ThreadProc(object state)
        {
            while (exit == false)
            {
                try
                {
                    // Take blocks until an item arrives, so the exit flag is only seen after an
                    // item has been handled.
                    var dataItem = _binThumbnailItems.Take();
                    // The "fade" marker is not a file. It gets a packaged image, set through
                    // NetUtilities, and bypasses the cache.
                    if (dataItem.ThumbnailFile == "fade")
                    {
                        NetUtilities.InvokeIfNecessary(new Action(() =>
                        {
                            dataItem.IconImageSource = new BitmapImage(new Uri("pack://application:,,,/Components.UI.VideoControls;component/Images/Fade.png", UriKind.Absolute));
                        }));
                    }
                    else MakeThumbnail(dataItem);
                }
                catch (OperationCanceledException)
                {
                    _binThumbnailItems.CompleteAdding();
                    break;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns true only when an image was found and set on the item.
        /// </summary>
        private bool MakeThumbnail(IThumbnail thumbItem)
        {
            // Init
            if (string.IsNullOrEmpty(thumbItem.ThumbnailFile)) return false;
            ImageSource thumbnail = null;

            // Check cache
            if (thumbItem.CacheThumbnails && _cachedImages.Contains(thumbItem.ThumbnailFile)) thumbnail = (ImageSource)_cachedImages[thumbItem.ThumbnailFile];

            // Render custom image
            if (thumbnail == null && thumbItem.HasCustomRender)
            {
                // A successful render with caching on reuses the image the item set on itself. A
                // successful render with caching off still returns false, and the item keeps its
                // own image.
                if (thumbItem.CustomRender(ICON_X_RES, ICON_Y_RES) && thumbItem.CacheThumbnails) thumbnail = thumbItem.IconImageSource;
                else return false;
            }

            // Generate from Welledex Alt-Stream
            if (thumbnail == null && AlternateStreams.HasWelledexThumbnail(thumbItem.ThumbnailFile)) thumbnail = AlternateStreams.LoadWelledexThumbnail(thumbItem.ThumbnailFile);

            // Generate still thumbnail
            if (thumbnail == null) thumbnail = GenerateStillThumbnail(thumbItem.ThumbnailFile);

            // Generate thumbnail in seperate process if necessary
            if (thumbnail == null) thumbnail = GenerateExternal(thumbItem.ThumbnailFile);

            if (thumbnail != null)
            {
                // Cache
                if (thumbItem.CacheThumbnails)
                {
                    // Removing and re-adding moves the key to the end, so a cache hit or a refresh
                    // counts as newest and is evicted last.
                    if (_cachedImages.Contains(thumbItem.ThumbnailFile)) _cachedImages.Remove(thumbItem.ThumbnailFile);
                    _cachedImages.Add(thumbItem.ThumbnailFile, thumbnail);
                    while (_cachedImages.Count > MAX_IMAGE_CACHE)
                    {
                        // The ordered dictionary keeps insertion order, so this drops the oldest
                        // entry.
                        _cachedImages.RemoveAt(0);
                    }
                }

                // A custom render has set the item's image itself; one from the cache is set here
                if (thumbItem.IconImageSource != thumbnail)
                {
                    thumbItem.IconImageSource = thumbnail;
                    // Freezing lets the UI thread use an image created on this worker thread.
                    thumbItem.IconImageSource.Freeze();
                }

                return true;
            }

            return false;
        }

        private ImageSource GenerateStillThumbnail(string filename)
        {
            // Get extension
            string path = null;
            // Lower-casing lets ".PNG" match ".png".
            string extension = Path.GetExtension(filename).ToLower();

            // The image used for these file types is a bitmap.png inside a folder built from the
            // file's path without its extension.
            if (string.CompareOrdinal(extension, ".cgxml") == 0 || string.CompareOrdinal(extension, ".livegfx") == 0)
                path = Path.ChangeExtension(filename, "") + "\\bitmap.png";

            // Use Image directly as thumbnail if it is a supported image type
            else if (string.CompareOrdinal(extension, ".png") == 0 ||
                     string.CompareOrdinal(extension, ".jpg") == 0 ||
                     string.CompareOrdinal(extension, ".bmp") == 0 ||
                     string.CompareOrdinal(extension, ".jpeg") == 0 ||
                     string.CompareOrdinal(extension, ".tif") == 0 ||
                     string.CompareOrdinal(extension, ".tiff") == 0 ||
                     string.CompareOrdinal(extension, ".gif") == 0)
            {
                path = filename;
            }
            // Convert to .png and use as thumbnail
            else if (string.CompareOrdinal(extension, ".liveset") == 0 ||
                     string.CompareOrdinal(extension, ".ofx") == 0 ||
                     string.CompareOrdinal(extension, ".effect") == 0 ||
                     string.CompareOrdinal(extension, ".lsproj") == 0 ||
                     string.CompareOrdinal(extension, ".hsproj") == 0 ||
                     string.CompareOrdinal(extension, ".aseproj") == 0 ||
                     string.CompareOrdinal(extension, ".animbuf") == 0)
            {
                // These types use a sidecar image, e.g. "D:\show\intro.liveset" becomes
                // "D:\show\intro.png".
                path = Path.ChangeExtension(filename, ".png");
            }

            // Load thumbnail image directly from file
            if (!String.IsNullOrEmpty(path))
            {
                try
                {
                    // Set up in-process loading
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // A relative or missing path throws here or at EndInit; the catch turns it
                    // into null so the next source is tried.
                    bi.UriSource = new Uri(path);
                    // Setting only the height keeps the aspect ratio, so the image decodes 118
                    // pixels tall.
                    bi.DecodePixelHeight = ICON_Y_RES;
                    // OnLoad reads the whole file during EndInit so the file is not held open.
                    // IgnoreImageCache makes an updated file be read again.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bi.EndInit();
                    bi.Freeze();

                    return bi;
                }
                catch
                {
                    //Don't tell the user
                }
            }
            return null;
        }

        private ImageSource GenerateExternal(string filename)
        {
            ImageSource thumbnail = null;

            try
            {
                using (Process process = new Process())
                {
                    // The arguments are the quoted file name and then the height, e.g. `
                    // "D:\clip.mov" 118`.
                    process.StartInfo.Arguments = string.Format(" \"{0}\" {1}", filename, ICON_Y_RES);
                    process.StartInfo.FileName = generatorExePath;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.EnableRaisingEvents = false;
                    process.Start();
                    // Waits up to three seconds and kills the process if it has not exited by
                    // then.
                    var exitInTime = process.WaitForExit(3000);
                    if (!exitInTime) process.Kill();
                }
            }
            catch
            {
                thumbnail = null;
            }

            // The result is read only from the file's alternate stream, whatever the process's
            // exit state. If nothing is there, null is returned.
            if (AlternateStreams.HasWelledexThumbnail(filename))
            {
                thumbnail = AlternateStreams.LoadWelledexThumbnail(filename);
            }

            return thumbnail;
        }
    }
}
