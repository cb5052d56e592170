/*
 * Sends a chosen still test pattern as a network video source through NDIlib, together with a
 * steady four-channel tone. Built-in patterns come from embedded gzip-compressed raw UYVY frames
 * that have PNG thumbnails, and user patterns come from PNG files in a per-user folder. Selecting
 * a list item either decompresses the frame into unmanaged memory or converts the bitmap to UYVY
 * with an alpha plane, and then sends it. The UI thread replaces the frame buffer and its
 * descriptor, and a one-second timer resends the current frame; both share them under one lock. A
 * background thread keeps sending a fixed audio buffer, which FillAudioBuffer rewrites when the
 * volume changes, and closing stops the timer and that thread before the sender is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using NewTek;
using System.Runtime.InteropServices;
using System.Timers;
using System.IO;
using System.Reflection;
using System.IO.Compression;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Application_Network_TestPatterns
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// The main listbox binds to this.
        public ObservableCollection<TestPattern> TestPatterns { get; private set; }

        /// Button handlers

        public void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            // Stopping the timer first keeps its thread-pool callback from resending while Close
            // runs the teardown in window_Closing.
            _timer.Stop();

            Close();
        }

        public void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b == null) return;

            TestPattern pattern = b.Tag as TestPattern;
            if (pattern == null) return;

            int index = TestPatterns.IndexOf(pattern);
            // Moving the selection back one item raises PatternListBox_SelectionChanged, so the
            // previous pattern goes on air before this one leaves the list. For the first item the
            // index becomes -1, the handler sees no item, and the current frame stays as it is.
            if (PatternListBox.SelectedIndex == index)
            {
                PatternListBox.SelectedIndex = index - 1;
            }
            TestPatterns.Remove(pattern);

            try
            {
                // For user patterns YuvResource is the full PNG path, so the file is removed as
                // well. Any failure to delete is ignored, and the list entry is already gone.
                System.IO.File.Delete(pattern.YuvResource);
            }
            catch (Exception)
            {
            }
        }

        public void OnMinimizeClicked(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The header double-click repeats this toggle, and both keep Max_Toggle_Button's checked
        /// state in step with the window state.
        /// </summary>
        public void OnMaxiClicked(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
                Max_Toggle_Button.IsChecked = true;
            }
            else
            {
                WindowState = WindowState.Normal;
                Max_Toggle_Button.IsChecked = false;
            }
        }

        public void OnUrlClicked(object sender, RoutedEventArgs e)
        {
            string Url = "http://product.example";

            try
            {
                System.Diagnostics.Process.Start(Url);
            }
            catch (Exception)
            {
            }
        }

        /// Main Header_grid

        private void Header_grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click toggles maximized the same way as OnMaxiClicked, and any other left
            // press starts DragMove, so the header grid acts as the window's title bar.
            if (e.ClickCount == 2)
            {
                if (this.WindowState == System.Windows.WindowState.Normal)
                {
                    this.WindowState = System.Windows.WindowState.Maximized;
                    Max_Toggle_Button.IsChecked = true;
                }
                else
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                    Max_Toggle_Button.IsChecked = false;
                }
            }
            else
                this.DragMove();
        }

        private void VisitNewTekStore(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://store.example");
        }

        /// Frame and audio format.
        const int xres = 1920;   // the size of an HD frame
        const int yres = 1080;
        /// <summary>
        /// 1920 * 2 = 3840 bytes per line and 3840 * 1080 = 4,147,200 bytes per frame, the fixed
        /// size OutputResource expects from each embedded resource.
        /// </summary>
        const int stride = xres * 2;  // 2 bytes per pixel.
        const int bufferSize = xres * yres * 2; // resolution x 2 for UYVY 8bit format
        const int numAudioChannels = 4;
        const int audioSampleRate = 48000;

        /// Window title and which instance this is.
        string WindowName = "NDI Test Patterns";
        /// <summary>
        /// Kept in a field so this instance's named event stays open, and its slot stays taken,
        /// while the window lives.
        /// </summary>
        System.Threading.EventWaitHandle uniqueHandle;
        int instance;

        /// <summary>
        /// Shared by CreateMessage and SendMessage so the UI thread and the timer thread never
        /// touch bufferPtr and videoFrame at the same time.
        /// </summary>
        static object messageLockObj = new object();
        /// <summary>
        /// HGlobal video buffer owned by CreateMessage, which frees and reallocates it for each
        /// pattern; window_Closing frees the last one.
        /// </summary>
        IntPtr bufferPtr = IntPtr.Zero;
        /// <summary>
        /// Stays zero if InitNDI fails to create the sender, and every send path checks it before
        /// doing anything.
        /// </summary>
        IntPtr sendInstancePtr = IntPtr.Zero;
        IntPtr audioBufferPtr = IntPtr.Zero;
        System.Timers.Timer _timer;
        /// <summary>
        /// Descriptor of the frame on air, rebuilt by CreateMessage with p_data pointing at
        /// bufferPtr and resent by SendMessage.
        /// </summary>
        NDIlib.video_frame_v2_t videoFrame;
        int audioStride = 0;
        int audioNumSamples = 0;
        /// <summary>
        /// Set by window_Closing and polled by the loop in AudioThreadProc.
        /// </summary>
        bool exitThread = false;
        /// <summary>
        /// Gains that multiply the sine, indexed by the saved Volume setting and by the volume
        /// combo. Index 3 is 1.0, unity gain, and index 9 is 0.0, so the default setting of 9
        /// starts silent.
        /// </summary>
        double[] Volumes = { 10.0, 5.011872336, 1.995262315, 1.0, 0.630957344, 0.251188643, 0.100, 0.063095734, 0.003981072, 0.0 };
        Thread audioThread = null;
        Dictionary<string, string> YuvResources = new Dictionary<string, string>();

        /// <summary>
        /// While true, VolumeChanged ignores events, so a selection made while the window is being
        /// built can't overwrite the saved Volume.
        /// </summary>
        bool _initializing = true;

        /// Allocate a zero-terminated UTF-8 copy of a string in unmanaged memory.
        static IntPtr StringToUtf8(string managedString)
        {
            // Get a UTF-8 byte array from the .NET Framework string

            byte[] strbytes = new byte[System.Text.Encoding.UTF8.GetByteCount(managedString) + 1];
            // The array is one byte longer than the encoded text and that last byte stays zero,
            // which gives the terminator. The caller owns the HGlobal block and must free it with
            // FreeHGlobal, as InitNDI does.
            System.Text.Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, strbytes, 0);

            // Allocate memory for the UTF-8 string.
            IntPtr result = System.Runtime.InteropServices.Marshal.AllocHGlobal(strbytes.Length);
            System.Runtime.InteropServices.Marshal.Copy(strbytes, 0, result, strbytes.Length);

            return result;
        }

        /// Convert a UTF-8 string to standard .NET string.
        static string Utf8ToString(IntPtr nativeUtf8, uint? length = null)
        {
            // run to end zero terminating
            uint len = 0;
            // With no length given, bytes are counted up to the first zero, which is left out:
            // "Hi" followed by a zero gives len 2. A given length is used as is, without looking
            // for a zero.
            if (length.HasValue)
            {
                len = length.Value;
            }
            else
            {
                while (Marshal.ReadByte(nativeUtf8, (int)len) != 0)
                    ++len;
            }

            byte[] strbuf = new byte[len];
            Marshal.Copy(nativeUtf8, strbuf, 0, strbuf.Length);

            return System.Text.Encoding.UTF8.GetString(strbuf);
        }

        public MainWindow()
        {
            // Tries the named events ...Instance1 through ...Instance8. The first name this
            // process creates sets the instance number, so at most eight copies run at once, and a
            // name whose creation throws is skipped.
            for (int i = 1; i < 9; i++)
            {
                string agentName = string.Format("NDITestPatternsInstance{0}", i);
                bool bNew;
                try
                {
                    uniqueHandle = new System.Threading.EventWaitHandle(false, EventResetMode.AutoReset, agentName, out bNew);
                    if (bNew)
                    {
                        instance = i;
                        break;
                    }
                    // Another instance's name: the handle is let go so that name is freed when
                    // that instance exits.
                    uniqueHandle.Dispose();
                }
                catch
                {
                }
            }
            // instance is still 0 only when all eight names were held by other processes or failed
            // to be created.
            if (instance == 0)
            {
                MessageBox.Show("Too many instances currently running.", WindowName);
                Close();
                return;
            }
            // InitNDI adds the same number suffix to the sender name, so the copies can be told
            // apart both in their windows and on the network.
            if (instance > 1)
                WindowName += String.Format(" ({0})", instance);

            Title = WindowName;

            // initialize our test pattern collection
            TestPatterns = new ObservableCollection<TestPattern>();
            
            // Runs before the UI is loaded, so the sender and the audio thread already exist when
            // the list's first selection sends a frame.
            InitNDI();

            /// UI
            InitializeComponent();

            // add all resources uyv.gz.* resources from the current assembly and add to our TestPatterns observable collection.
            var items = new List<string>();
            foreach (string s in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                if (!s.ToLower().EndsWith(".yuv.gz", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                items.Add(s);
            }
            items.Sort();
            foreach (string s in items)
            {
                // eg: from "Application.Network.TestPatterns.Resources.BBC_Pattern.yuv.gz" to "BBC_Pattern"
                int yuvsuffix = s.LastIndexOf(".yuv.gz", StringComparison.InvariantCultureIgnoreCase);
                string filename = s.Remove(yuvsuffix);
                int sep = filename.LastIndexOf('.');
                // With no dot left, sep is -1 and the name is kept whole.
                if (sep > 1)
                    filename = filename.Remove(0, sep + 1); // example: remove leading eg. "Application.Network.TestPatterns.Resources."

                if (string.IsNullOrEmpty(filename))
                    continue;

                // eg: "BBC_Pattern.png"
                string pngfilename = filename + ".png";
                // search the resources for that file:
                foreach (string res in Assembly.GetExecutingAssembly().GetManifestResourceNames())
                {
                    // The leading dot keeps the suffix from matching a longer name, so
                    // ".Pattern.png" does not match "BBC_Pattern.png". A .yuv.gz resource with no
                    // matching PNG, or with a PNG that fails to decode, is not listed.
                    if (!res.ToLower().EndsWith("." + pngfilename, StringComparison.InvariantCultureIgnoreCase))
                        continue;
                    // we found a matching BBC_Pattern.png in our assembly. Use it as our icon.
                    try
                    {
                        using (Stream iconfile = Assembly.GetExecutingAssembly().GetManifestResourceStream(res))
                        {
                            var newPattern = new TestPattern();
                            newPattern.DisplayName = filename;
                            newPattern.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconfile, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            newPattern.YuvResource = s;
                            newPattern.IsUserPattern = false;
                            TestPatterns.Add(newPattern);
                        }
                    }
                    catch
                    {
                    }
                    // Stops at the first matching PNG even if decoding it failed.
                    break;
                }
            }

            // add all .png user patterns
            LoadUserPatterns();

            /// Restore the last selected pattern and volume.

                string prevPatternFilename = Properties.Settings.Default["LastSelectedPattern"] as string;
                // Built-ins are added before user patterns, so when both share the saved
                // DisplayName the built-in wins. With no match, index 0 is used.
                int prevPattern = 0;
                if (!string.IsNullOrEmpty(prevPatternFilename))
                {
                    for (int i = 0; i < TestPatterns.Count; i++)
                    {
                        if (TestPatterns[i].DisplayName == prevPatternFilename)
                        {
                            prevPattern = i;
                            break;
                        }
                    }
                }
                // Raises PatternListBox_SelectionChanged, which sends the first frame and saves
                // the name back.
                PatternListBox.SelectedIndex = prevPattern;
                // Clamps the saved value into 0..9, so a stored 12 becomes 9 and -1 becomes 0.
                int prevVolumeIndex = System.Math.Max(0, System.Math.Min(Volumes.Length - 1, (int)Application_Network_TestPatterns.Properties.Settings.Default["Volume"]));
            _initializing = false; // starts broadcasting
            // Because _initializing is now false, a change here reaches VolumeChanged, which saves
            // the index and refills the audio buffer.
            VolumeCombo.SelectedIndex = prevVolumeIndex;

            PatternListBox.Focus();

            // Fires every 1000 ms on a thread-pool thread and resends the current frame; see
            // _timer_Elapsed.
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _timer.Start();
        }

        void LoadUserPatterns()
        {
            // This is the same folder OnAddPatternClicked writes into. If it can't be created, no
            // user patterns are loaded.
            string destdir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ExampleVendor\TestPatterns\User\";

            // ensure destdir exists
            if (!Directory.Exists(destdir))
            {
                try
                {
                    Directory.CreateDirectory(destdir);
                }
                catch (Exception)
                {
                    return;
                }
            }

            // add all .png files
            var files = Directory.GetFiles(destdir, "*.png", SearchOption.AllDirectories);
            // foreach png file we load it as a BitmapFrame
            foreach (string f in files)
            {
                // Each PNG found, including those in subfolders, becomes a user pattern whose
                // YuvResource is its full path, which OutputUserPattern loads and OnDeleteClicked
                // deletes.
                var newPattern = new TestPattern();
                newPattern.DisplayName = Path.GetFileNameWithoutExtension(f);
                newPattern.YuvResource = f;
                newPattern.IsUserPattern = true;

                // then set the thumbnail
                if (File.Exists(f))
                {
                    // OnLoad reads the file now, so the PNG is not kept open and can later be
                    // deleted or overwritten. A file that doesn't decode is not listed.
                    try
                    {
                        newPattern.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(f), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        // and lastly add to our collection so binding sees it as a test pattern
                        TestPatterns.Add(newPattern);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// Set up NDI.
        void InitNDI()
        {
            // Create our NDI sender.
            string name = "Test Pattern";
            // Matches the window-title suffix, so a second copy announces "Test Pattern (2)".
            if (instance > 1)
                name += String.Format(" ({0})", instance);
            IntPtr pNDI_name = StringToUtf8(name);
            IntPtr pNDI_groups = IntPtr.Zero;  // optional, you can pass NULL/IntPtr.Zero for the default

            // Called before send_create; window_Closing pairs it with NDIlib.destroy.
            NDIlib.initialize();

            var sendSettings = new NDIlib.send_create_t()
            {
                p_ndi_name = pNDI_name,
                p_groups = pNDI_groups,
                clock_video = true,
                clock_audio = true,
            };

            // If this returns zero, the audio thread is never started, and CreateMessage,
            // SendMessage and the timer callback all return early, so nothing is sent.
            sendInstancePtr = NDIlib.send_create(ref sendSettings);

            // free the strings that we allocated
            Marshal.FreeHGlobal(pNDI_name);
            Marshal.FreeHGlobal(pNDI_groups);

            // check if the send creation worked
            if (sendInstancePtr == IntPtr.Zero)
            {
                Console.WriteLine("Failed to create send instance");
                return;
            }

            InitAudio();
        }

        void InitAudio()
        {
            double samplesPerMillisecond = 48.0;

            // The (int) cast applies to samplesPerMillisecond before the multiply, giving
            // 48 * 100 = 4800 samples, which is 0.1 s at 48000 Hz. The stride is 4800 * 4 = 19200
            // bytes per channel, and the buffer is 4 * 19200 = 76800 bytes.
            audioNumSamples = (int)samplesPerMillisecond * 100;
            audioStride = audioNumSamples * sizeof(float);

            // allocate 
            audioBufferPtr = Marshal.AllocHGlobal(numAudioChannels * audioStride);

            // The buffer is filled before the thread starts, so the first send already carries the
            // tone at the saved volume.
            FillAudioBuffer();

            // create and start the audioThread that runs our AudioThreadProc function
            this.audioThread = new Thread(AudioThreadProc)
            {
                IsBackground = true,
                Name = "NdiTestPatternAudioThread"
            };
            this.audioThread.Start();
        }

        private void FillAudioBuffer()
        {
            // if our buffer is not allocated bail now
            if (audioBufferPtr == IntPtr.Zero)
                return;

            // Reads the saved setting rather than the combo, which is why VolumeChanged saves the
            // new index before calling this.
            int selectedVolumeIndex = System.Math.Max(0, System.Math.Min(Volumes.Length - 1, (int)Application_Network_TestPatterns.Properties.Settings.Default["Volume"]));
            double volume = Volumes[selectedVolumeIndex];

            double PI2 = 2.0 * Math.PI;
            double samplesPerMillisecond = 48.0;

            float[] buff = new float[audioNumSamples];
            // milliseconds advances by 1/48 per sample, so sin(2π·ms) completes one cycle every 48
            // samples, a 1000 Hz tone at 48000 Hz. The 4800-sample buffer holds exactly 100
            // cycles, so sending it again and again gives no jump at the seam.
            for (int s = 0; s < audioNumSamples; s++)
            {
                double milliseconds = s / samplesPerMillisecond;
                // sine wave
                buff[s] = (float)(Math.Sin(PI2 * milliseconds) * volume);

            }

            // The layout is planar, with channel c starting c * audioStride bytes in (channel 2 at
            // 38,400). All four channels carry the same tone.
            for (int c = 0; c < numAudioChannels; c++)
            {
                IntPtr dest = new IntPtr(audioBufferPtr.ToInt64() + c * audioStride);
                Marshal.Copy(buff, 0, dest, audioNumSamples);
            }
        }

        private void AudioThreadProc()
        {
            // Returns without sending if InitNDI failed or InitAudio never sized and allocated the
            // buffer.
            if (audioBufferPtr == IntPtr.Zero
                || sendInstancePtr == IntPtr.Zero
                || audioStride == 0
                || audioNumSamples == 0)
                return;

            // Built once: p_data keeps pointing at audioBufferPtr, so the next send picks up
            // whatever FillAudioBuffer last wrote without the frame being rebuilt.
            NDIlib.audio_frame_v2_t audioFrame = new NDIlib.audio_frame_v2_t()
            {
                sample_rate = audioSampleRate,
                no_channels = numAudioChannels,
                no_samples = audioNumSamples,
                timecode = NDIlib.send_timecode_synthesize,
                p_data = audioBufferPtr,
                channel_stride_in_bytes = audioStride
            };

            // Ends when window_Closing sets exitThread, after the send in progress returns.
            while(!exitThread && sendInstancePtr != IntPtr.Zero)
            {
                /* this will block if there's already audio queued to the sender */
                NDIlib.send_send_audio_v2(sendInstancePtr, ref audioFrame);
            }
        }

        private bool CreateMessage(int xres, int yres, bool alpha = false)
        {
            // An early exit before taking the lock, so nothing is freed or allocated when there is
            // no sender.
            if (sendInstancePtr == IntPtr.Zero)
                return false;

            // The old buffer is freed and replaced only under the lock, so a timer-thread
            // SendMessage can't send from memory that is being released.
            lock (messageLockObj)
            {
                if (bufferPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(bufferPtr);
                    bufferPtr = IntPtr.Zero;
                }

                if (sendInstancePtr == IntPtr.Zero)
                    return false;

                // These locals hide the class constants, so the size follows the arguments:
                // 1920x1080 gives 3840 bytes per line and 4,147,200 bytes in all. The descriptor
                // below declares 30000/1001 (about 29.97) fps and a 4:3 aspect only for frames 720
                // wide and 480 to 576 lines tall; otherwise it uses xres/yres, e.g. 1920/1080 ≈
                // 1.78.
                int stride = xres * 2; // bytes
                int bufferSize = yres * stride;
                // UYVA adds a one-byte-per-pixel alpha plane after the UYVY lines, taking
                // 1920x1080 from 4,147,200 to 6,220,800 bytes.
                if (alpha)
                    bufferSize += xres * yres;
                bufferPtr = Marshal.AllocHGlobal(bufferSize);

                // Fill the frame
                videoFrame = new NDIlib.video_frame_v2_t()
                {
                    xres = xres,
                    yres = yres,
                    FourCC = alpha ? NDIlib.FourCC_type_e.FourCC_type_UYVA : NDIlib.FourCC_type_e.FourCC_type_UYVY,
                    frame_rate_N = 30000,
                    frame_rate_D = 1001,
                    picture_aspect_ratio = (xres == 720 && yres < 577 && yres > 479) ? 4.0f / 3.0f : (float)xres / (float)yres,
                    frame_format_type = NDIlib.frame_format_type_e.frame_format_type_progressive,
                    timecode = 0L,
                    p_data = bufferPtr,
                    line_stride_in_bytes = stride
                };
            }

            // Callers write the pixels into bufferPtr only after a true result, then call
            // SendMessage.
            return bufferPtr != IntPtr.Zero;
        }

        private void SendMessage()
        {
            if (sendInstancePtr == IntPtr.Zero)
                return;

            lock (messageLockObj)
            {
                // Called from the UI thread after a pattern is written and from the timer thread
                // each second. The lock keeps both from overlapping with CreateMessage.
                NDIlib.send_send_video_v2(sendInstancePtr, ref videoFrame);
            }
        }

        private void OutputResource(string patternName)
        {
            // Built-in patterns are always sent as 1920x1080 UYVY with no alpha plane.
            if (CreateMessage(xres, yres))
            {
                try
                {
                    // load our single frame from the resource into our buffer
                    byte[] buffer = new byte[bufferSize];
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(patternName))
                    {
                        using (GZipStream zip = new GZipStream(stream, CompressionMode.Decompress))
                        {
                            using (MemoryStream mem = new MemoryStream())
                            {
                                // Appends each decompressed chunk of up to bufferSize bytes to mem
                                // until Read returns 0, so the whole stream is read however
                                // GZipStream splits it.
                                int count = 0;
                                do
                                {
                                    count = zip.Read(buffer, 0, bufferSize);
                                    if (count > 0)
                                    {
                                        mem.Write(buffer, 0, count);
                                    }
                                }
                                while (count > 0);

                                // Copies exactly bufferSize bytes, and any extra bytes are
                                // ignored. A resource that decompresses to less than one full
                                // frame makes the copy throw, and the catch below drops it.
                                Marshal.Copy(mem.ToArray(), 0, bufferPtr, buffer.Length);

                                SendMessage();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void OnAddPatternClicked(object sender, RoutedEventArgs e)
        {
            // The same per-user folder that LoadUserPatterns scans.
            string destdir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ExampleVendor\TestPatterns\User\";

            // ensure destdir exists
            if (!Directory.Exists(destdir))
            {
                try
                {
                    Directory.CreateDirectory(destdir);
                }
                catch (Exception)
                {
                    return;
                }
            }            

            bool bOverwrote = false;
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Opens the dialog where the last import came from; the folder is saved only when a
            // file is chosen.
            dlg.InitialDirectory = (Application_Network_TestPatterns.Properties.Settings.Default["LastImportDir"] as string);
            dlg.Filter = "All Images|*.bmp;*.jpg;*.jpeg;*.jpe;*.jif;*.jfif;*.jfi;"
                        + "*.tif;*.tiff;*.png|"
                        + "BMP images|*.bmp|"
                        + "JPEG images|*.jpg; *.jpeg; *.jpe; *.jif; *.jfif; *.jfi|"
                        + "PNG images|*.png|"
                        + "TIFF images|*.tiff; *.tif";
            if (dlg.ShowDialog() == true)
            {
                Properties.Settings.Default["LastImportDir"] = Path.GetDirectoryName(dlg.FileName);
                Properties.Settings.Default.Save();

                string filename = dlg.FileName;

                // Only the base name is kept, and the extension becomes .png, so bars.jpg becomes
                // bars.png in the user folder. A later bars.tif maps to the same file and brings
                // up the overwrite prompt.
                string newfilename = Path.Combine(destdir, Path.GetFileName(filename));
                newfilename = Path.ChangeExtension(newfilename, ".png");

                // convert to PNG in destdir
                try
                {
                    using (Bitmap bmp = (Bitmap)System.Drawing.Image.FromFile(filename, true))
                    {
                        if (bmp == null)
                        {
                            MessageBox.Show(string.Format("Failed to load {0}", Path.GetFileName(filename)), WindowName);
                            return;
                        }

                        // Cloning to 32bpp ARGB saves every import in one pixel format, whatever
                        // the source format was.
                        using (Bitmap dest = bmp.Clone(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), PixelFormat.Format32bppArgb))
                        {
                            if (File.Exists(newfilename))
                            {
                                // Set before the prompt, but Cancel returns at once, so the flag
                                // is acted on only after a save.
                                bOverwrote = true;
                                if (MessageBox.Show(this, "Overwrite existing file?", "File exists.", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                                    return;
                            }


                            dest.Save(newfilename, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                }
                catch
                {
                    // Any failure to load, convert or save the image ends the import here and
                    // leaves the list unchanged.
                    MessageBox.Show(string.Format("Failed to import {0}", Path.GetFileName(filename)), WindowName);
                    return;
                }

                // if a file was overwritten, then remove it from our list
                if (bOverwrote)
                {
                    // Drops the stale entry for the overwritten path, moving the selection back
                    // one as OnDeleteClicked does. The break is needed because the collection
                    // changed inside the foreach.
                    foreach(TestPattern tp in TestPatterns)
                    {
                        if (tp.YuvResource == newfilename)
                        {
                            int index = TestPatterns.IndexOf(tp);
                            if (PatternListBox.SelectedIndex == index)
                            {
                                PatternListBox.SelectedIndex = index - 1;
                            }
                            TestPatterns.Remove(tp);
                            break;
                        }
                    }
                }

                var newPattern = new TestPattern();
                newPattern.DisplayName = Path.GetFileNameWithoutExtension(newfilename);
                newPattern.YuvResource = newfilename;
                newPattern.IsUserPattern = true;

                // then set the thumbnail
                if (File.Exists(newfilename))
                {
                    newPattern.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(newfilename), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    // and lastly add to our collection so binding sees it as a test pattern
                    TestPatterns.Add(newPattern);

                    // Selecting the new item raises PatternListBox_SelectionChanged, which sends
                    // the imported image at once.
                    PatternListBox.SelectedItem = newPattern;
                }
            }
        }

        private void OutputUserPattern(TestPattern tp)
        {
            try
            {
                // User patterns are read from disk again on every selection.
                using (Bitmap bmp = (Bitmap)System.Drawing.Image.FromFile(tp.YuvResource, true))
                {
                    if (bmp == null)
                        return;

                    // Format32bppArgb stores each pixel in memory as B, G, R, A bytes, the BGRA
                    // input the conversion below takes.
                    using (Bitmap dest = bmp.Clone(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), PixelFormat.Format32bppArgb))
                    {
                        int srcWidth = dest.Width;
                        int srcHeight = dest.Height;
                        BitmapData srcData = dest.LockBits(new System.Drawing.Rectangle(0, 0, dest.Width, dest.Height), ImageLockMode.ReadOnly, dest.PixelFormat);
                        int srcStride = srcData.Stride;

                        // The frame keeps the image's own size instead of the 1920x1080 of the
                        // built-ins, and it carries an alpha plane.
                        if (CreateMessage(srcWidth, srcHeight, true))
                        {
                            int sizeY = srcWidth * 2;
                            int bufferSize = srcHeight * sizeY;

                            // The alpha plane starts right after the UYVY lines. For 1280x720 that
                            // is 1280 * 2 * 720 = 1,843,200 bytes in, followed by 921,600 alpha
                            // bytes at a stride of srcWidth.
                            IntPtr pDestUyv = bufferPtr + bufferSize;

                            ProcessingFX.color_conversion_bgra_uyvy(srcData.Scan0, srcStride,
                                                                            bufferPtr, sizeY,
                                                                            pDestUyv, srcWidth, // we give it a dest alpha plane
                                                                            srcWidth, srcHeight,
                                                                            709); // luma coefs

                            SendMessage();
                        }
                        dest.UnlockBits(srcData);
                    }
                }
            }
            catch (Exception)
            {
                // The frame sent before stays on air; the user is told this one failed.
                MessageBox.Show(string.Format("Failed to load {0}", Path.GetFileName(tp.YuvResource)), WindowName);
            }
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (sendInstancePtr == IntPtr.Zero)
                return;

            // Resends the current videoFrame once a second from a thread-pool thread, relying on
            // the lock in SendMessage.
            SendMessage();
        }

        private void PatternListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TestPattern tp = PatternListBox.SelectedItem as TestPattern;
            // Null when the selection is cleared, for example by deleting the first item; the
            // frame on air is then left unchanged.
            if (tp == null)
                return;
            PatternListBox.ScrollIntoView(PatternListBox.SelectedItem);

            // User patterns are PNG paths converted on the fly, and built-ins are embedded raw
            // frames.
            if (tp.IsUserPattern)
                OutputUserPattern(tp);
            else
                OutputResource(tp.YuvResource);

            Title = WindowName + " - " + tp.DisplayName;

            // Saved by DisplayName, which the constructor matches on the next start to restore the
            // selection.
            Application_Network_TestPatterns.Properties.Settings.Default["LastSelectedPattern"] = tp.DisplayName;
            Application_Network_TestPatterns.Properties.Settings.Default.Save();
        }

        private void VolumeChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs only after construction, and only when the combo holds exactly one entry per
            // Volumes element, so a combo index maps straight to a gain.
            if (_initializing || VolumeCombo.Items.Count != Volumes.Length)
                return;

            int selectedVolumeIndex = System.Math.Max(0, System.Math.Min(Volumes.Length - 1, VolumeCombo.SelectedIndex));
            Application_Network_TestPatterns.Properties.Settings.Default["Volume"] = selectedVolumeIndex;
            Application_Network_TestPatterns.Properties.Settings.Default.Save();
            // FillAudioBuffer reads the setting just saved and rewrites the buffer that the audio
            // thread keeps sending.
            FillAudioBuffer();
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            _timer.Stop();

            if (audioThread != null)
            {
                // The loop in AudioThreadProc ends after its current send returns. Polling every
                // 100 ms waits for that, so the sender is destroyed only after the thread has
                // stopped using it.
                exitThread = true;
                while (audioThread.IsAlive)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            audioThread = null;

            // free the buffer
            if (bufferPtr != IntPtr.Zero)
                Marshal.FreeHGlobal(bufferPtr);

            // Destroy the NDI sender
            NDIlib.send_destroy(sendInstancePtr);

            // Not required, but nice
            NDIlib.destroy();

            Application_Network_TestPatterns.Properties.Settings.Default.Save();
        }

        private void window_ContentRendered(object sender, EventArgs e)
        {
            // Unsubscribing makes this run only on the first render.
            this.ContentRendered -= window_ContentRendered;

            // ContainerFromItem gives null when nothing is selected or the item's container hasn't
            // been generated, hence the check. Focusing the container lets the arrow keys start
            // from the restored selection.
            ListBoxItem firstItem = (ListBoxItem)PatternListBox.ItemContainerGenerator.ContainerFromItem(PatternListBox.SelectedItem);
            if (firstItem != null)
                firstItem.Focus();
        }
    }
}
