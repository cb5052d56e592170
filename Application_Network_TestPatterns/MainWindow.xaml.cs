/*
 * Runs a WPF window that lists built-in test frames and user-imported images and sends the chosen
 * one as an NDI video source, along with a steady sine tone on four audio channels. The
 * constructor claims a system-wide instance number, creates the NDI sender and the audio thread,
 * and only then builds the UI, loads the pattern list and restores the saved pattern and volume. A
 * selection change rebuilds the shared unmanaged frame buffer and sends it once. A one-second
 * timer resends that same frame from another thread, so messageLockObj guards every rebuild and
 * send. Closing stops the timer, waits for the audio thread to end and then tears down the sender.
 */
using Application_Network_TestPatterns.Properties;
using Microsoft.Win32;
using NewTek;
using static NewTek.NDIlib;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Interop;
using System.Text;

namespace Application_Network_TestPatterns
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Built-in frames are always 1920x1080 UYVY at 2 bytes per pixel, so a line is 3,840 bytes
        /// and a whole frame is 1920*1080*2 = 4,147,200 bytes.
        /// </summary>
        private const int xres = 1920, yres = 1080;
        private const int stride = (xres * 2);
        private const int bufferSize = xres * yres * 2;

        /// <summary>
        /// Base title; the constructor adds an instance suffix, and each selection adds " - " plus
        /// the pattern name.
        /// </summary>
        private string WindowName = "Test Patterns";

        private const int numAudioChannels = 4;
        private const int audioSampleRate = 48000;
        /// <summary>
        /// Guards bufferPtr and videoFrame between the UI thread, which rebuilds them, and the
        /// timer thread, which sends them. Monitor locks are re-entrant, so OutputResource can hold
        /// it while CreateMessage and SendMessage lock it again.
        /// </summary>
        private readonly static object messageLockObj = new object();
        public ObservableCollection<TestPattern> TestPatterns { get; private set; }
        /// <summary>
        /// Linear sine amplitude for each VolumeCombo index, and the saved "Volume" setting is that
        /// index. Index 3 gives 1.0 and the last index gives 0, which is silence.
        /// </summary>
        double[] Volumes = new double[] { 10.0, 5.011872336, 1.995262315, 1.0, 0.630957344, 0.251188643, 0.1, 0.063095734, 0.003981072, 0 };
        /// <summary>
        /// Keeps VolumeChanged from acting until the constructor has finished loading, so selection
        /// events raised while the combo is built can't overwrite the saved volume.
        /// </summary>
        bool _initializing = true;

        Dictionary<string,string> YuvResources = new Dictionary<string,string>();

        /// <summary>
        /// This handle must stay open for the window's lifetime, because keeping it open is what
        /// keeps this process's instance name claimed.
        /// </summary>
        EventWaitHandle? uniqueHandle = null;
        /// <summary>
        /// Stays 0 when none of the eight names could be claimed; otherwise it holds a value from 1
        /// to 8.
        /// </summary>
        private int instance;

        private System.Timers.Timer? _timer;

        /// <summary>
        /// Unmanaged frame memory that videoFrame.p_data points at. Each CreateMessage call
        /// replaces it, and window_Closing frees it.
        /// </summary>
        nint bufferPtr = IntPtr.Zero;

        /// <summary>
        /// CreateMessage rebuilds this and SendMessage reads it; both happen under messageLockObj.
        /// </summary>
        NewTek.NDIlib.video_frame_v2_t videoFrame;

        /// <summary>
        /// Stays zero when the NDI sender could not be created, and every sending path returns
        /// early in that case.
        /// </summary>
        nint sendInstancePtr = IntPtr.Zero;

        /// <summary>
        /// Set by InitAudio to 4800 * 4 = 19,200, which is used as the byte distance between
        /// channel planes: four planes of 4,800 floats fill the 76,800-byte audioBufferPtr.
        /// </summary>
        int audioStride = 0;
        int audioNumSamples = 0;
        nint audioBufferPtr = IntPtr.Zero;

        /// <summary>
        /// window_Closing sets this and AudioThreadProc polls it to leave its send loop.
        /// </summary>
        bool exitThread = false;
        Thread? audioThread = null;

        public MainWindow()
        {
            try
            {
                // Sometimes config file is corrupted; if this fails it will throw and is hard to find a fix other
                // than to delete their profile/appdata/roaming/Newtek/NDIHLS2.whatever
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException e)
            {
                // Deleting the file named in the exception is a best-effort reset: if the delete
                // fails, start-up carries on anyway.
                if (File.Exists(e.Filename))
                {
                    try
                    {
                        File.Delete(e.Filename);
                    }
                    catch
                    {
                        // Doesn't matter
                    }
                }
            }



            // Check for multiple instances...
            // Cheating! Its lot easier to just work through instance names
            for (int index = 1; index < 9; index++)
            {
                // Tries the names ending 1 through 8 in order. The first name this process creates
                // is the one it keeps, so the lowest free number wins.
                string uniqueName = string.Format("NDITestPatternsInstance{0}", index);
                bool newUnique = false;
                try
                {
                    // Named events are visible across processes; newUnique comes back false when
                    // another running instance already owns this name.
                    uniqueHandle = new EventWaitHandle(false, EventResetMode.AutoReset, uniqueName, out newUnique);
                    if (newUnique)
                    {
                        // The handle is not disposed here, so the name stays owned until this
                        // process exits.
                        instance = index;
                        break;
                    }
                    // Another instance's name: the handle is let go so that name is freed when
                    // that instance exits.
                    uniqueHandle.Dispose();
                }
                catch
                {
                    // Thrown if a system wide unique lock could not be created
                    // which really shouldn't happen.
                }
            }

            // Process instance types...
            if (instance == 0)
            {
                // All eight names are taken, so the window closes and the constructor returns
                // before the NDI sender or the UI are set up.
                MessageBox.Show("Too many instances currently running.", WindowName);
                Close();
                return;
            }
            if (instance > 1)
            {
                // For example, instance 2 gives "Test Patterns (2)", and InitNDI adds the same
                // suffix to the NDI source name.
                WindowName += string.Format(" ({0})", instance);
            }

            Title = WindowName;

            TestPatterns = new ObservableCollection<TestPattern>();

            // Runs before InitializeComponent, so the sender and the audio thread already exist
            // when XAML-raised events start calling send paths.
            InitNDI();
            
            InitializeComponent();


            // set max window height to usable screen height
            Rect r = SystemParameters.WorkArea;
            MaxHeight = r.Height;



            // Add yuv 'resources'
            List<string> resourceNames = new List<string>();
            // Built-in patterns are embedded resources whose names end in ".yuv.gz". Sorting them
            // by full resource name sets their order in the list.
            var names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (var name in names)
            {
                if (name.ToLower().EndsWith(".yuv.gz", StringComparison.InvariantCultureIgnoreCase))
                {
                    resourceNames.Add(name);
                }
            }

            resourceNames.Sort();

            foreach (var resourceName in resourceNames)
            {
                // Derives the display name. For example, "A.B.Bars.yuv.gz" loses ".yuv.gz" to
                // become "A.B.Bars", and everything up to the last dot is then removed, leaving
                // "Bars". A dot at position 0 or 1 is not stripped.
                int indexYuv = resourceName.LastIndexOf(".yuv.gz", StringComparison.InvariantCultureIgnoreCase);
                var displayName = resourceName.Remove(indexYuv);

                int index2 = displayName.LastIndexOf('.');
                if (index2 > 1)
                {
                    displayName = displayName.Remove(0, index2 + 1);
                }


                // A pattern is listed only when some resource ending in "." + displayName + ".png"
                // exists for its icon. The first match is used and the search stops there.
                if (!string.IsNullOrEmpty( displayName))
                {
                    var iconName = displayName + ".png";
                    var iconNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                    foreach (var icon in iconNames)
                    {
                        if (icon.ToLower().EndsWith('.' + iconName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            try
                            {
                                // BitmapCacheOption.OnLoad decodes the whole image before this
                                // stream is disposed at the end of the block. If decoding throws,
                                // this pattern is skipped.
                                using var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(icon);

                                var testPattern = new TestPattern();
                                testPattern.DisplayName = displayName;
                                testPattern.YuvResource = resourceName;
                                testPattern.IsUserPattern = false;
                                testPattern.Icon = BitmapFrame.Create(resourceStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                                TestPatterns.Add(testPattern);
                            }
                            catch 
                            {
                                ;
                            }
                            break;
                        }
                    }


                }
            }

            // User patterns are appended after the built-in ones, so on a duplicate display name
            // the search below picks the built-in one.
            LoadUserPatterns();

            // Restores the previous selection by display name: the first match wins, and index 0
            // is used when there is no saved name or no match.
            string lastSelectedPattern = Properties.Settings.Default["LastSelectedPattern"] as string;
            int selectedIndex = 0;
            if( !string.IsNullOrEmpty(lastSelectedPattern))
            {
                for( int index=0; index < TestPatterns.Count; ++index)
                {
                    if( TestPatterns[index].DisplayName==lastSelectedPattern)
                    {
                        selectedIndex = index;
                        break;
                    }
                }
            }

            // Setting SelectedIndex raises SelectionChanged, which is what sends the first frame.
            PatternListBox.SelectedIndex = selectedIndex;


            // Clamps the saved index to 0..9, so an out-of-range setting picks the nearest end of
            // Volumes.
            int defaultVol = (int)Properties.Settings.Default["Volume"] ;
            int idx = Math.Max(0,Math.Min(Volumes.Length - 1, defaultVol));

            // The flag is cleared before the assignment below, so VolumeChanged does handle it: it
            // saves the index and refills the audio buffer.
            _initializing = false;
            VolumeCombo.SelectedIndex = idx;

            PatternListBox.Focus();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the sending
            // paths lock messageLockObj.
            _timer = new System.Timers.Timer(1000);
            // Hook up the Elapsed event for the timer
            _timer.Elapsed += _timer_Elapsed;
            // Start the timer
            _timer.Start();

        }

        /// <summary>
        /// Lists every .png in the per-user folder and its subfolders. Here YuvResource holds a
        /// file path, not a resource name, and IsUserPattern sends these patterns to
        /// OutputUserPattern. If the folder can't be created, no user patterns are added.
        /// </summary>
        private void LoadUserPatterns()
        {
            string userPatternDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\NewTek\\TestPatterns\\User\\";
            if (!Directory.Exists(userPatternDir))
            {
                try
                {
                    Directory.CreateDirectory(userPatternDir);
                }
                catch
                {
                    return;
                }
            }

            foreach (var file in Directory.GetFiles(userPatternDir, "*.png", SearchOption.AllDirectories))
            {
                var testPattern = new TestPattern();
                testPattern.DisplayName = Path.GetFileNameWithoutExtension(file);
                testPattern.YuvResource = file;
                testPattern.IsUserPattern = true;
                if (File.Exists(file))
                {
                    // A file that doesn't decode is not listed.
                    try
                    {
                        // OnLoad reads the whole image while the bitmap is being created, so the
                        // file is not kept open and can later be deleted or overwritten.
                        testPattern.Icon = BitmapFrame.Create(new System.Uri(file,uriKind:UriKind.Absolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                        TestPatterns.Add(testPattern);
                    }
                    catch
                    {
                    }
                }
            }

        }

        public void OnCloseClicked(object sender, RoutedEventArgs e)
        {
            // Stops the periodic resend before closing; window_Closing stops the timer again.
            _timer.Stop();
            Close();
        }

        public void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            Button? btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            // The delete button's Tag carries the pattern it belongs to; a sender without one is
            // ignored.
            var testPattern = btn.Tag as TestPattern;
            if (testPattern == null)
            {
                return;
            }

            int index = TestPatterns.IndexOf(testPattern);

            if (PatternListBox.SelectedIndex == index)
            {
                // Moves the selection up before removing the item, which sends the pattern above.
                // Deleting the item at index 0 sets the index to -1, and
                // PatternListBox_SelectionChanged ignores the resulting null selection.
                PatternListBox.SelectedIndex = index - 1;  // Select one above
            }

            TestPatterns.Remove(testPattern);

            try
            {
                // The list entry is already gone even if the file delete fails; the error is
                // ignored.
                System.IO.File.Delete(testPattern.YuvResource);
            }
            catch
            {
                ;
            }
        }

        public void OnMinimizeClicked(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        public void OnMaxiClicked(object sender, RoutedEventArgs e)
        {
            // Any state other than Normal, Minimized included, goes back to Normal, and the toggle
            // button's checked state is kept in step with the window state.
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
            const string url = @"http://ndi.tv";
            try
            {
                var sInfo = new ProcessStartInfo(url)
                {
                    UseShellExecute = true,
                };
                Process.Start(sInfo);
            }
            catch
            {
                ; // ignore
            }
        }



        private void Header_grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the custom header toggles maximize the same way as OnMaxiClicked;
            // any other press starts a window drag.
            if (e.ClickCount == 2)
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
            else
                this.DragMove();
        }


        private void VisitNewTekStore(object sender, RoutedEventArgs e)
        {
            var sInfo = new ProcessStartInfo("https://store.newtek.com")
            {
                UseShellExecute = true,
            };
            Process.Start(sInfo);
        }

        static IntPtr StringToUtf8(string managedString)
        {
            // The extra byte is left zero so the native copy is NUL-terminated; for example, "Test
            // Pattern (2)" needs 16 bytes and gets 17. The caller must release the result with
            // FreeHGlobal.
            byte[] utf8Bytes = new byte[Encoding.UTF8.GetByteCount(managedString) + 1];
            Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, utf8Bytes, 0);
            var nativeUtf8 = Marshal.AllocHGlobal(utf8Bytes.Length);
            Marshal.Copy(utf8Bytes, 0, nativeUtf8, utf8Bytes.Length);
            return nativeUtf8;
        }
        static string Utf8ToString(IntPtr nativeUtf8, uint? length = null)
        {
            uint len = 0;
            // Without a length, it counts bytes up to the first zero byte and decodes only those
            // bytes.
            if (length.HasValue)
            {
                len = length.Value;
            }
            else
            {
                while (Marshal.ReadByte(nativeUtf8, (int)len) != 0) ++len;
            }
            byte[] buffer = new byte[(int)len];
            System.Runtime.InteropServices.Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer);
        }

        void InitNDI()
        {
            string finalName = "Test Pattern";
            if (instance > 1)
            {
                finalName += string.Format(" ({0})", instance);
            }

            // The UTF-8 name is freed as soon as send_create has returned.
            IntPtr name = StringToUtf8(finalName);
            IntPtr groups = IntPtr.Zero;

            NewTek.NDIlib.initialize();

            // Create an NDI sender
            NewTek.NDIlib.send_create_t sendMode = new NewTek.NDIlib.send_create_t() { p_ndi_name = name, p_groups = groups, clock_video = true, clock_audio = true };
            sendInstancePtr = NewTek.NDIlib.send_create(ref sendMode);

            Marshal.FreeHGlobal(name);
            Marshal.FreeHGlobal(groups);

            // Did it succeed?
            if (sendInstancePtr == IntPtr.Zero)
            {
                // On failure, audio is not started and sendInstancePtr stays zero, so the later
                // sending paths do nothing.
                Console.WriteLine("Failed to create send instance");
                return;
            }

            InitAudio();
        }

        void InitAudio()
        {
            double samplesPerMillisecond = 48.0;
            // 48 samples per millisecond * 100 = 4,800 samples, so each audio frame holds 100 ms
            // at 48 kHz.
            audioNumSamples = ((int)samplesPerMillisecond * 100);
            audioStride = audioNumSamples * numAudioChannels;
            audioBufferPtr = Marshal.AllocHGlobal(audioStride * sizeof(float));
            FillAudioBuffer();

            audioThread = new Thread(AudioThreadProc);
            // A background thread does not keep the process alive if the window closes without
            // joining it.
            audioThread.IsBackground = true;
            audioThread.Name = "NdiTestPatternAudioThread";
            audioThread.Start();
        }

        void FillAudioBuffer()
        {
            if (audioBufferPtr == IntPtr.Zero)
            {
                return;
            }

            // Reads the volume back from settings, so VolumeChanged must save the new index before
            // calling this method.
            int defaultVol = (int)Properties.Settings.Default["Volume"];
            int idx = Math.Max(0, Math.Min(Volumes.Length - 1, defaultVol));
            double amplitude = Volumes[idx];

            double samplesPerMillisecond = 48.0;
            float[] tmpBuffer = new float[audioNumSamples];
            for (int i = 0; i < audioNumSamples; i++)
            {
                // Time is in milliseconds, so sin(2π·time) completes one cycle per millisecond, a
                // 1 kHz tone. The 4,800 samples hold exactly 100 cycles, so frames sent back to
                // back join without a jump.
                double time = i / samplesPerMillisecond;
                tmpBuffer[i] = (float)(Math.Sin(2.0 * Math.PI * time) * amplitude);
            }

            // Copy to each channel buffer
            for (int c=0; c < numAudioChannels; ++c)
            {
                // Channel planes start at byte offsets 0, 19,200, 38,400 and 57,600, and each gets
                // the same 4,800 floats.
                IntPtr cptr = new IntPtr(((IntPtr)audioBufferPtr).ToInt64() + (c * audioStride));
                Marshal.Copy(tmpBuffer, 0, cptr, audioNumSamples);
            }


        }

        void AudioThreadProc()
        {
            if (audioBufferPtr == IntPtr.Zero || sendInstancePtr == IntPtr.Zero || audioStride == 0 || audioNumSamples == 0)
            {
                return;
            }

            // The frame is built once and points at the shared buffer, so a refill by
            // FillAudioBuffer is heard on the next send without rebuilding the frame.
            NewTek.NDIlib.audio_frame_v2_t audioFrame = new NewTek.NDIlib.audio_frame_v2_t()
            {
                sample_rate = audioSampleRate,
                no_channels = numAudioChannels,
                no_samples = audioNumSamples,
                timecode = NewTek.NDIlib.send_timecode_synthesize,
                p_data = audioBufferPtr,
                channel_stride_in_bytes = audioStride
            };


            // Sends the same 100 ms buffer over and over until window_Closing sets exitThread.
            while (!exitThread && sendInstancePtr != IntPtr.Zero)
            {
                NewTek.NDIlib.send_send_audio_v2(sendInstancePtr, ref audioFrame);
            }
        }

        bool CreateMessage(int xres, int yres, bool alpha = false)
        {
            if (sendInstancePtr == IntPtr.Zero)
            {
                return false;
            }

            // Freeing the old buffer and allocating the new one under the lock keeps the timer
            // from sending a frame whose memory has just been freed.
            lock (messageLockObj)
            {
                if (bufferPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(bufferPtr);
                    bufferPtr = IntPtr.Zero;
                }

                if (sendInstancePtr == IntPtr.Zero)
                {
                    return false;
                }

                // These parameters shadow the class constants, so user images get a frame the size
                // of the image rather than 1920x1080.
                int stride = xres * 2;
                int payLoadSize = yres * stride;
                if (alpha)
                {
                    // UYVA adds a one-byte-per-pixel alpha plane after the UYVY data; for example,
                    // 1920x1080 gives 4,147,200 + 2,073,600 = 6,220,800 bytes.
                    payLoadSize += xres * yres;
                }


                bufferPtr = Marshal.AllocHGlobal(payLoadSize);

                videoFrame = new NewTek.NDIlib.video_frame_v2_t()
                {
                    xres = xres,
                    yres = yres,
                    FourCC = alpha ? FourCC_type_e.FourCC_type_UYVA : FourCC_type_e.FourCC_type_UYVY,
                    frame_rate_N = 30000,
                    frame_rate_D = 1001,

                    // The aspect ratio
                    picture_aspect_ratio = (xres == 720 && yres < 577 && yres > 479) ? 4.0f / 3.0f : (float)xres / (float)yres,

                    // This is a progressive frame
                    frame_format_type = frame_format_type_e.frame_format_type_progressive,

                    // Timecode.
                    timecode = 0,

                    // The video memory used for this frame
                    p_data = bufferPtr,

                    // The line to line stride
                    line_stride_in_bytes = stride
                };
            }

            return bufferPtr != IntPtr.Zero;
        }

        void SendMessage()
        {
            if (sendInstancePtr == IntPtr.Zero)
            {
                return;
            }

            lock (messageLockObj)
            {
                // Send the frame
                NewTek.NDIlib.send_send_video_v2(sendInstancePtr, ref videoFrame);
            }
        }

        void OutputResource(string patternName)
        {
            // The whole rebuild, fill and send runs under the lock, so the timer can't resend the
            // buffer while it is only partly filled.
            lock (messageLockObj)
            {
                if ( CreateMessage( xres, yres)==true)
                {
                    try
                    {
                        var outputBuffer = new byte[bufferSize];
                        using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(patternName))
                        {
                            using ( var gzipStream = new GZipStream( resourceStream, CompressionMode.Decompress))
                            {
                                using (var memStream = new MemoryStream())
                                {
                                    // Decompresses in chunks of up to bufferSize bytes and gathers
                                    // them in memStream until Read returns 0.
                                    var read = 0;
                                    do
                                    {
                                        // Each read writes into the start of outputBuffer;
                                        // memStream gathers the reads into the whole frame.
                                        read = gzipStream.Read(outputBuffer, 0, bufferSize);
                                        if (read > 0)
                                        {
                                            memStream.Write(outputBuffer, 0, read);
                                        }
                                    } while (read > 0);

                                    // Copies exactly bufferSize bytes, so the decompressed data
                                    // must hold at least one full 1920x1080 UYVY frame; any bytes
                                    // past that are ignored. Any exception here is swallowed
                                    // below, and this method then sends nothing.
                                    Marshal.Copy(memStream.ToArray(), 0, bufferPtr, outputBuffer.Length);

                                    SendMessage();
                                }
                            }
                        }
                    }
                    catch
                    {
                        ;
                    }
                }
            }
        }

        public void OnAddPatternClicked(object sender, RoutedEventArgs e)
        {
            string userPatternDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\NewTek\\TestPatterns\\User\\";
            if (!Directory.Exists(userPatternDir))
            {
                try
                {
                    Directory.CreateDirectory(userPatternDir);
                }
                catch
                {
                    return;
                }
            }

            bool overwrite = false;
            OpenFileDialog open = new OpenFileDialog();
            // The dialog opens in the folder of the last import, which is saved below once a file
            // has been picked.
            open.InitialDirectory = Properties.Settings.Default["LastImportDir"] as string;
            open.Filter = "All Images|*.bmp;*.jpg;*.jpeg;*.jpe;*.jif;*.jfif;*.jfi;*.tif;*.tiff;*.png|" +
                          "BMP images|*.bmp|JPEG images|*.jpg; *.jpeg; *.jpe; *.jif; *.jfif; *.jfi|" +
                          "PNG images|*.png|" +
                          "TIFF images|*.tiff; *.tif";
            if (open.ShowDialog() == true)
            {
                Properties.Settings.Default["LastImportDir"] = System.IO.Path.GetDirectoryName(open.FileName);
                Properties.Settings.Default.Save();

                string sourcePath = open.FileName;
                string destPath = Path.Combine(userPatternDir, Path.GetFileName(sourcePath));

                // The copy keeps the source file's name but always becomes a .png; for example,
                // "logo.jpg" is stored as "logo.png".
                destPath = Path.ChangeExtension(destPath, ".png");

                try
                {
                    // A file that loads but is not a Bitmap fails the cast and lands in the catch
                    // below as a failed import.
                    using (Bitmap? original = (Bitmap?)System.Drawing.Image.FromFile(sourcePath, true))
                    {
                        if (original == null)
                        {
                            MessageBox.Show(string.Format("Failed to load {0}", Path.GetFileName(sourcePath)));
                            return; // failed
                        }

                        // Convert to 32bpp ARGB before saving as PNG
                        using (Bitmap? cloned = original.Clone(new Rectangle(0,0,original.Width,original.Height),PixelFormat.Format32bppArgb))
                        {
                            // overwrite optionality
                            if (File.Exists(destPath))
                            {
                                overwrite = true;
                                // Choosing Cancel returns before anything is saved, so the
                                // existing file and its list entry stay as they were.
                                if (MessageBox.Show(this, "Overwrite existing file?", "File exists.", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                                {
                                    return;
                                }
                            }

                            // Format32bppArgb is stored in memory as B,G,R,A bytes, so the saved
                            // PNG keeps any alpha channel.
                            cloned.Save(destPath, ImageFormat.Png);
                        }
                    }
                }
                catch
                {
                    MessageBox.Show(string.Format("Failed to import {0}", Path.GetFileName(sourcePath)));
                    return;
                }

                if (overwrite)
                {
                    foreach (var pattern in TestPatterns)
                    {
                        // Removes the entry for the overwritten file so the list shows one entry
                        // per file; the break is needed because removing from TestPatterns and
                        // then carrying on with the foreach would throw.
                        if (pattern.YuvResource == destPath)
                        {
                            int index = TestPatterns.IndexOf(pattern);

                            if (PatternListBox.SelectedIndex == index)
                            {
                                PatternListBox.SelectedIndex = index - 1;  // Select next one up
                            }

                            TestPatterns.Remove(pattern);
                            break;
                        }
                    }
                }


                var testPattern = new TestPattern();
                testPattern.DisplayName = Path.GetFileNameWithoutExtension(destPath);
                testPattern.YuvResource = destPath;
                testPattern.IsUserPattern = true;
                if (File.Exists(destPath))
                {
                    testPattern.Icon = BitmapFrame.Create(new System.Uri(destPath), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    TestPatterns.Add(testPattern);

                    // Selecting the new entry raises SelectionChanged, which sends the imported
                    // image right away.
                    PatternListBox.SelectedItem = testPattern;
                }

            }
        }



        void OutputUserPattern(TestPattern tp)
        {
            try
            {
                // Reloads the PNG on every selection, so changes made to the file on disk are
                // picked up.
                using (Bitmap? original = (Bitmap?)System.Drawing.Image.FromFile(tp.YuvResource, true))
                {
                    if (original == null)
                    {
                        return;
                    }
                    using (Bitmap? cloned = original.Clone(new Rectangle(0, 0, original.Width, original.Height), PixelFormat.Format32bppArgb))
                    {
                        int hres = cloned.Width;
                        int yres = cloned.Height;

                        // The locked rows are B,G,R,A bytes in memory, and data.Stride is the
                        // source row length, for example 3,200 bytes for an 800-wide image.
                        var data = cloned.LockBits(new Rectangle(0,0,cloned.Width, cloned.Height), ImageLockMode.ReadOnly, cloned.PixelFormat);

                        int stride = data.Stride;

                        if ( CreateMessage(hres, yres, alpha:true) == true)
                        {
                            int stride1 = hres * 2;
                            int payLoadSize = yres * stride1;

                            // The alpha area starts right after the UYVY data; for example, an
                            // 800x600 image gives 600 * 1,600 = 960,000 bytes of UYVY, then
                            // 480,000 alpha bytes at pDstC.
                            nint pDstC = bufferPtr + payLoadSize;

                            // ProcessingFX.color_conversion_bgra_uyvy is given the locked source
                            // pixels and both destination areas: the UYVY area at bufferPtr and
                            // the area starting at pDstC.
                            ProcessingFX.color_conversion_bgra_uyvy(data.Scan0, stride, bufferPtr, stride1, pDstC, hres, hres, yres, 709);

                            SendMessage();
                        }
                        cloned.UnlockBits(data);
                    }
                }
            }
            catch
            {
                // The frame sent before stays on air; the user is told this one failed.
                MessageBox.Show(string.Format("Failed to load {0}", Path.GetFileName(tp.YuvResource)));
            }
        }

        // Transmit no more than once per second; improves idle efficiency, helps with duo-pc/multi-machine recvs
        private void _timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // When no sender exists, the timer has nothing to resend.
            if (sendInstancePtr == IntPtr.Zero)
            {
                return;
            }

            // Resends the last built frame once per elapsed second, under SendMessage's lock.
            SendMessage();
        }

        private void PatternListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, for example after deleting the
            // item at index 0.
            TestPattern? tp = PatternListBox.SelectedItem as TestPattern;
            if (tp == null)
            {
                return;
            }

            PatternListBox.ScrollIntoView(PatternListBox.SelectedItem);

            // User patterns are image files converted on the fly; built-in ones are compressed
            // resources read by resource name.
            if (tp.IsUserPattern)
            {
                OutputUserPattern(tp);
            }
            else
            { 
                OutputResource(tp.YuvResource);
            }

            Title = WindowName + " - " + tp.DisplayName;
            // Saved by display name so the constructor can reselect this pattern on the next
            // start.
            Properties.Settings.Default["LastSelectedPattern"] = tp.DisplayName;
            Properties.Settings.Default.Save();
        }

        private void VolumeChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also ignored while the combo does not yet hold one item per Volumes entry, so a
            // partly built list can't save an index.
            if (_initializing == true || VolumeCombo.Items.Count != Volumes.Length)
            {
                return;
            }

            int idx = Math.Max(0, Math.Min(Volumes.Length - 1, VolumeCombo.SelectedIndex));
            // The index is saved before FillAudioBuffer because that method reads the volume back
            // from settings.
            Properties.Settings.Default["Volume"] = idx;
            Properties.Settings.Default.Save();

            // Update audio
            FillAudioBuffer();
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            _timer.Stop();

            if (audioThread != null)
            {
                // Signals the audio thread, then polls every 100 ms until it has left the loop, so
                // it is no longer sending when the sender is destroyed below.
                exitThread = true;

                while (audioThread.IsAlive == true)
                {
                    Thread.Sleep(100);
                }
            }

            audioThread = null;

            // Frees the last frame buffer built by CreateMessage.
            if (bufferPtr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(bufferPtr);
            }

            // Destroy the NDI sender
            NewTek.NDIlib.send_destroy(sendInstancePtr);

            // Not required, but nice
            NewTek.NDIlib.destroy();

            // save any user properties
            Properties.Settings.Default.Save();
        }



        private void window_ContentRendered(object sender, EventArgs e)
        {
            // Unsubscribing makes this handler run only once, on the first render.
            ContentRendered -= window_ContentRendered;

            // Item containers exist only after the list has been rendered, so this focus step
            // waits for ContentRendered. ContainerFromItem returns null when no container exists
            // for the item.
            ListBoxItem? lbItem = (ListBoxItem?)PatternListBox.ItemContainerGenerator.ContainerFromItem(PatternListBox.SelectedItem);
            if (lbItem!=null)
            {
                lbItem.Focus();
            }
        }
    }

}
