/*
 * Keeps static lists of the system's display devices, picks a primary and a secondary display from
 * them, and answers which display holds a window, handle or point. UpdateDisplays enumerates
 * devices with EnumDisplayDevices while it holds _DisplayChangeLock, creates or refreshes Display
 * objects, detects case displays, chooses the primary by adapter name and takes the secondary from
 * the multiview displays. The static constructor calls Initialize, which does a first refresh,
 * starts a background watcher thread and subscribes to SystemEvents.DisplaySettingsChanged. That
 * handler only sets a flag and a timestamp; the watcher refreshes once changes have been quiet for
 * 1.5 s and then raises DisplaySettingChanged. Counts, flags and timestamps are guarded by
 * SyncObject, the lists by _DisplayChangeLock, and the primary and secondary references by their
 * own semaphores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Interop;
using Framework.UI.ExtensionMethods;
using Framework.UI.Utilities;

namespace Framework.UI.Graphics
{
    public sealed class DisplayManager
    {
        #region Fields
        /// <summary>
        /// Monitor lock for the scalar flags, counts and timestamps below; the lists and the
        /// primary and secondary references use the semaphores instead.
        /// </summary>
        private static object SyncObject = new object();
        /// <summary>
        /// Set by the system settings-changed handler and by every refresh that finds displays. The
        /// watcher refreshes only while it is true. Because UpdateDisplays sets it, a refresh
        /// started outside the watcher, such as by SwapPrimary, is followed by a watcher refresh
        /// 1.5 s later.
        /// </summary>
        private static bool _AllowUpdate = false;
        private static bool _IsInitializing = false;
        /// <summary>
        /// Set true by each refresh that finds displays; the watcher clears it only while
        /// _IsSettingForegroundWindow is false.
        /// </summary>
        private static bool _LayoutChanged = false;
        /// <summary>
        /// Within this class it is only ever set to true.
        /// </summary>
        private static bool _IsSettingForegroundWindow = false;
        private static int _ActiveDisplayCount = 0;
        private static int _AttachedDisplayCount = 0;
        /// <summary>
        /// Written by every Initialize call. When it is above zero, UpdateDisplays runs a second
        /// case-display search if the first pass found none.
        /// </summary>
        public static int _NumExpectedCaseDisplays = 0;
        /// <summary>
        /// DateTime.Now ticks. The watcher waits until 1.5 s have passed since this value, and each
        /// system settings event moves it forward.
        /// </summary>
        private static long _LastUpdate = 0;
        private static long _LastChange = 0;
        /// <summary>
        /// UpdateDisplays keeps these two objects and fills them through CopyFrom; only Initialize
        /// replaces the references.
        /// </summary>
        private static Display _PrimaryDisplay = null;
        private static Display _SecondaryDisplay = null;
        /// <summary>
        /// Holds every enumerated device that Display.Create returned an object for. Entries are
        /// added here and never removed.
        /// </summary>
        private static List<Display> _ActiveDisplays = new List<Display>();
        /// <summary>
        /// The members of _ActiveDisplays whose IsAttached is currently true, with no duplicates.
        /// </summary>
        private static List<Display> _AttachedDisplays = new List<Display>();
        /// <summary>
        /// Binary semaphore guarding both lists. Unlike lock, a Semaphore has no owner and does not
        /// allow re-entry, so code running while UpdateDisplays holds it must not read
        /// ActiveDisplays or AttachedDisplays, or it waits forever.
        /// </summary>
        private static Semaphore _DisplayChangeLock = new Semaphore(1, 1);
        private static Semaphore _ChangePrimaryDisplayLock = new Semaphore(1, 1);
        private static Semaphore _ChangeSecondaryDisplayLock = new Semaphore(1, 1);
        #endregion
        #region Properties
        /// <summary>
        /// Becomes true at the end of the first Initialize call, which the static constructor
        /// makes.
        /// </summary>
        public static bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// A cached count written by UpdateDisplays, and only when a refresh found at least one
        /// device.
        /// </summary>
        public static int ActiveDisplayCount
        {
            get
            {
                int val = 0;
                lock (SyncObject)
                {
                    val = _ActiveDisplayCount;
                }
                return val;
            }
            private set
            {
                lock (SyncObject)
                {
                    _ActiveDisplayCount = value;
                }
            }
        }

        public static int AttachedDisplayCount
        {
            get
            {
                int val = 0;
                lock (SyncObject)
                {
                    val = _AttachedDisplayCount;
                }
                return val;
            }
            private set
            {
                lock (SyncObject)
                {
                    _AttachedDisplayCount = value;
                }
            }
        }

        /// <summary>
        /// The semaphore protects only reading and writing the reference. The object's contents are
        /// changed in place by UpdateDisplays through CopyFrom.
        /// </summary>
        public static Display PrimaryDisplay
        {
            get
            {
                _ChangePrimaryDisplayLock.WaitOne();
                Display val = _PrimaryDisplay;
                _ChangePrimaryDisplayLock.Release();
                return val;
            }
            private set
            {
                _ChangePrimaryDisplayLock.WaitOne();
                _PrimaryDisplay = value;
                _ChangePrimaryDisplayLock.Release();
            }
        }

        public static Display SecondaryDisplay
        {
            get
            {
                _ChangeSecondaryDisplayLock.WaitOne();
                Display val = _SecondaryDisplay;
                _ChangeSecondaryDisplayLock.Release();
                return val;
            }
            private set
            {
                _ChangeSecondaryDisplayLock.WaitOne();
                _SecondaryDisplay = value;
                _ChangeSecondaryDisplayLock.Release();
            }
        }

        /// <summary>
        /// Returns a copy of the list taken under the lock, so callers can iterate it while a
        /// refresh runs. The Display objects inside the copy are shared.
        /// </summary>
        public static ReadOnlyCollection<Display> ActiveDisplays
        {
            get
            {
                _DisplayChangeLock.WaitOne();
                ReadOnlyCollection<Display> val = _ActiveDisplays.ToList().AsReadOnly();
                _DisplayChangeLock.Release();
                return val;
            }
        }

        public static ReadOnlyCollection<Display> AttachedDisplays
        {
            get
            {
                _DisplayChangeLock.WaitOne();
                ReadOnlyCollection<Display> val = _AttachedDisplays.ToList().AsReadOnly();
                _DisplayChangeLock.Release();
                return val;
            }
        }

        /// <summary>
        /// The attached list without the lock, for the detection that UpdateDisplays runs while it
        /// holds _DisplayChangeLock.
        /// </summary>
        internal static List<Display> AttachedDisplaysWhileUpdating { get { return _AttachedDisplays; } }

        /// <summary>
        /// Active displays that are not primary, not case displays and on the same adapter as the
        /// primary; the list is empty when PrimaryDisplay is null. It reads _ActiveDisplays without
        /// _DisplayChangeLock, which is why UpdateDisplays can call it while holding that lock.
        /// </summary>
        public static ReadOnlyCollection<Display> MultiviewDisplays
        {
            get
            {
                List<Display> val = new List<Display>();
                if (PrimaryDisplay != null)
                {
                    foreach (Display s in _ActiveDisplays.Where(d => !d.IsPrimaryDisplay && !d.IsCaseDisplay() && string.Equals(PrimaryDisplay.AdapterName, d.AdapterName))) val.Add(s);
                }
                return new ReadOnlyCollection<Display>(val);
            }
        }

        /// <summary>
        /// Bounding box of the active non-case displays on the primary's adapter, with int.MaxValue
        /// meaning not yet set. For example, two 1920x1080 displays at 0,0 and 1920,0 give
        /// Rectangle(0, 0, 3840, 1080). With no match, every side stays int.MaxValue, so width and
        /// height are 0.
        /// </summary>
        public static Rectangle DesktopRect
        {
            get
            {
                int left = int.MaxValue;
                int right = int.MaxValue;
                int top = int.MaxValue;
                int bottom = int.MaxValue;
                foreach (Display disp in ActiveDisplays.Where(d => !d.IsCaseDisplay() && string.Equals(PrimaryDisplay.AdapterName, d.AdapterName)))
                {
                    if (left == int.MaxValue || disp.CurrentDisplayMode.Left < left) left = disp.CurrentDisplayMode.Left;
                    if (top == int.MaxValue || disp.CurrentDisplayMode.Top < top) top = disp.CurrentDisplayMode.Top;
                    if (right == int.MaxValue || disp.CurrentDisplayMode.Right > right) right = disp.CurrentDisplayMode.Right;
                    if (bottom == int.MaxValue || disp.CurrentDisplayMode.Bottom > bottom) bottom = disp.CurrentDisplayMode.Bottom;
                }
                return new System.Drawing.Rectangle(left, top, right - left, bottom - top);
            }
        }
        #endregion
        #region DisplayChanged

        /// <summary>
        /// Raised by the watcher after each refresh it performs and by ForceDisplayChangedEvent, on
        /// the application's dispatcher thread.
        /// </summary>
        public static event EventHandler<EventArgs> DisplaySettingChanged;
        #endregion
        #region  StaticMethods
        /// <summary>
        /// Initialization happens on first use of the class, so a later Initialize(n) without
        /// overrideInit only updates the expected case-display count and returns.
        /// </summary>
        static DisplayManager()
        {
            // Listen for when the display settings change and update the displays.
            DisplayManager.Initialize(0);
        }

        private DisplayManager()
        {
        }

        /// <summary>
        /// Passes overrideInit false, so after the static constructor has run, this only records
        /// numCaseDisplays.
        /// </summary>
        public static void Initialize(int numCaseDisplays = 0)
        {
            Initialize(false, numCaseDisplays);
        }

        public static void Initialize(bool overrideInit, int numCaseDisplays = 0)
        {
            // Set before the early return, so even a skipped call changes how many case displays
            // the next refresh looks for.
            _NumExpectedCaseDisplays = numCaseDisplays;

            // A second call returns early unless overrideInit is true. Forcing it refreshes the
            // displays again; the watcher thread and the event handler are only set up once.
            if (IsInitialized || _IsInitializing)
            {
                // If forced init, allow it
                bool shouldSkipInit = overrideInit != true;

                if (shouldSkipInit)
                {
                    return;
                }
            }

            // Fresh empty objects give UpdateDisplays something to call CopyFrom on; it
            // dereferences both references without a null check.
            _IsInitializing = true;

            // Start from fresh slate when calling Initialize
            PrimaryDisplay = Display.Empty();
            SecondaryDisplay = Display.Empty();

            UpdateDisplays();

            // The first refresh sets _AllowUpdate when it finds displays. Clearing it stops the
            // watcher from repeating that refresh 1.5 s later.
            AllowUpdates(false);

            // The watcher thread and the event subscription are created only on the first pass, so
            // a forced re-initialization does not add a second watcher or handler.
            if (!IsInitialized)
            {
                // Create a thread to watch for display changes.
                Thread runThread = new System.Threading.Thread(Run);
                runThread.IsBackground = true;
                runThread.Priority = ThreadPriority.Lowest;
                runThread.Name = "Components.UI.DisplayManager";
                runThread.Start();

                // Hook to system's display settings change event
                SystemEvents.DisplaySettingsChanged += OnSystemDisplaySettingsChanged;
            }
            _IsInitializing = false;
            IsInitialized = true;
        }

        /// <summary>
        /// Makes the current secondary display the primary, and only when both are attached. The
        /// new primary's DevMode is taken with its position zeroed, and every other active display
        /// is shifted by the new primary's old position. For example, a secondary at 1920,0 becomes
        /// 0,0 and an old primary at 0,0 moves to -1920,0.
        /// </summary>
        public static void SwapPrimary()
        {
            if (PrimaryDisplay.IsAttached && SecondaryDisplay.IsAttached)
            {
                DevMode primaryMode = DevMode.Empty;
                ReadOnlyCollection<Display> activeDisplays = ActiveDisplays;
                var primaryDisplaySettings = SecondaryDisplay.CurrentDisplayMode.DevMode;
                primaryMode.Copy(ref primaryDisplaySettings);
                // Taken from the secondary's own mode before primaryMode's position is zeroed
                // inside the loop.
                var tempX = primaryDisplaySettings.dmPositionX;
                var tempY = primaryDisplaySettings.dmPositionY;

                foreach (var itr in activeDisplays)
                {
                    // Skips the new primary itself, so only the other displays are moved relative
                    // to it.
                    if (itr.DisplayName != primaryMode.dmDeviceName)
                    {
                        DevMode otherMonitorMode = DevMode.Empty;
                        var mode = itr.CurrentDisplayMode.DevMode;
                        otherMonitorMode.Copy(ref mode);

                        otherMonitorMode.dmPositionX -= tempX;
                        otherMonitorMode.dmPositionY -= tempY;
                        primaryMode.dmPositionX = 0;
                        primaryMode.dmPositionY = 0;

                        // CDS_NORESET stores the primary change in the registry without applying
                        // it. The next call, with CDS_RESET, applies the pending settings
                        // together.
                        User32.ChangeDisplaySettingsEx(primaryMode.dmDeviceName, ref primaryMode, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_SET_PRIMARY | ChangeDisplaySettingsFlags.CDS_NORESET, IntPtr.Zero);
                        User32.ChangeDisplaySettingsEx(itr.DisplayName, ref otherMonitorMode, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_RESET, IntPtr.Zero);
                    }
                }
                // Reloads the lists and the primary and secondary choices from the new system
                // layout.
                UpdateDisplays();
            }

        }

        public static void UpdateDisplays()
        {
            // Held for the whole refresh, so readers of ActiveDisplays and AttachedDisplays wait
            // until the lists and choices are consistent.
            _DisplayChangeLock.WaitOne();
            try
            {
                // Clears both the primary and the secondary first. If none of the passes below
                // picks one, it stays empty and unattached.
                Display tempDisp = Display.Empty();
                PrimaryDisplay.CopyFrom(ref tempDisp);
                SecondaryDisplay.CopyFrom(ref tempDisp);

                DisplayDeviceParams deviceParams = DisplayDeviceParams.Empty;
                var index = 0;
                // Enumerates devices at index 0, 1, 2 and so on until the call returns false.
                while (User32.EnumDisplayDevices(null, index, ref deviceParams, 0))
                {
                    // Known devices are refreshed in place, and new names get a Display object. If
                    // Display.Create returns null, that device is skipped for this refresh.
                    Display display = GetDisplayFromName(deviceParams.DeviceName);
                    if (display == null)
                    {
                        display = Display.Create(deviceParams.DeviceName);
                        if (display != null)
                        {
                            _ActiveDisplays.Add(display);
                            if (display.IsAttached)
                            {
                                _AttachedDisplays.Add(display);
                            }
                        }
                    }
                    else
                    {
                        // After Update, the attached list is brought in line with IsAttached. A
                        // device is removed when it becomes detached and re-added once when it
                        // reattaches.
                        display.Update();

                        if (!display.IsAttached)
                        {
                            _AttachedDisplays.Remove(display);
                        }
                        else if (!_AttachedDisplays.Contains(display))
                        {
                            _AttachedDisplays.Add(display);
                        }
                    }
                    ++index;
                }

                // First, figure out if any displays are the case display
                foreach (var display in _AttachedDisplays)
                {
                    // Every attached display gets DetectIsCaseDisplay(false). The true pass below
                    // runs only when case displays are expected and none was marked, and it stops
                    // at the first display that returns true.
                    display.DetectIsCaseDisplay(false);
                }

                // Second, try to find the case display if they are waiting on one, and we didn't previously see one
                if (_NumExpectedCaseDisplays > 0)
                {
                    if (!_AttachedDisplays.Where(disp => disp.IsCaseDisplay()).Any())
                    {
                        foreach (var display in _AttachedDisplays)
                        {
                            if (display.DetectIsCaseDisplay(true))
                            {
                                break;
                            }
                        }
                    }
                }

                // Third, figure out which display is the primary display
                foreach (var display in _ActiveDisplays)
                {
                    // Currently, for NVidia and Intel both do this: set the Primary Display to the "physical primary display"
                    //  Since the case display can become the NVidia primary display when the TC8 base is attached, we don't
                    //  want to switch the primary display to the case display
                    bool alwaysShowPrimary     = display.IsPrimaryDisplay && display.AdapterName != null && (display.AdapterName.StartsWith("nvidia", StringComparison.OrdinalIgnoreCase) || display.AdapterName.StartsWith("intel", StringComparison.OrdinalIgnoreCase));
                    // Case by case: a display reporting primary on an nvidia or intel adapter
                    // becomes PrimaryDisplay and ends the loop, even if it is a case display. A
                    // primary case display on any other adapter loses IsPrimaryDisplay. Any other
                    // display is left unchanged.
                    bool neverShowPrimary      = display.IsPrimaryDisplay && display.IsCaseDisplay();

                    if(!alwaysShowPrimary && neverShowPrimary)
                    {
                        // We are on an OEM graphics card that reporting the Case display as the primary display.  The Case display 
                        // shouldn't be the primary display, the "real primary display" should be primary.  This specific logic 
                        // is here to handle a specific device where the case display is the primary display
                        display.IsPrimaryDisplay = false;
                    } 
                    else if (alwaysShowPrimary)
                    {
                        Display tempPrimary = display;
                        PrimaryDisplay.CopyFrom(ref tempPrimary);
                        break;
                    }
                }

                // Fallback pass, tried once per adapter prefix while PrimaryDisplay is still
                // unattached.
                string[] primaryDisplayAdapters = new string[] {"nvidia", "intel" };

                // Fourth: if the display displays weren't found do a second pass look at all display adapters to find a primary
                foreach (var adapterName in primaryDisplayAdapters)
                {
                    if (!PrimaryDisplay.IsAttached)
                    {
                        foreach (var display in _AttachedDisplays)
                        {
                            if (display.AdapterName != null)
                            {
                                // Picks the first attached display with an adapter name that
                                // either starts with the prefix or is not a case display. For
                                // example, with [case display on another adapter, normal display],
                                // the second display is chosen on the first prefix.
                                if (display.AdapterName.ToLower().StartsWith(adapterName) || !display.IsCaseDisplay())
                                {
                                    display.IsPrimaryDisplay = true;
                                    Display tempPrimary = display;
                                    PrimaryDisplay.CopyFrom(ref tempPrimary);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Fifth: Set the secondary display, by looking at all the MULTIVIEW displays and set the secondary display to the first one
                if (MultiviewDisplays.Count > 0)
                {
                    // The first multiview display, in _ActiveDisplays order, becomes the
                    // secondary. Otherwise the secondary stays empty from the reset above.
                    var secondaryMonitor = MultiviewDisplays.First();
                    SecondaryDisplay.CopyFrom(ref secondaryMonitor);
                }

                // When enumeration yields nothing, counts, timestamps and flags keep their
                // previous values. Otherwise _LastUpdate becomes now and _AllowUpdate true, so the
                // watcher refreshes again 1.5 s later unless the caller clears the flag, as
                // Initialize and Run do.
                if (_ActiveDisplays.Count != 0 || _AttachedDisplays.Count != 0)
                {
                    ActiveDisplayCount = _ActiveDisplays.Count;
                    AttachedDisplayCount = _AttachedDisplays.Count;
                    long now = DateTime.Now.Ticks;
                    SetLastChangeTime(now);
                    SetLastUpdateTime(now);
                    SetLayoutChanged(true);
                    AllowUpdates(true);
                }
            }
            finally
            {
                // Every path reaches this Release, so an exception above does not leave the
                // lock held and block all readers.
                _DisplayChangeLock.Release();
            }
        }

        /// <summary>
        /// Checks attached displays that report primary and are not case displays. The minimum test
        /// uses the DPI-scaled size: for example, 1920x1080 at GetDPI 125 gives a factor of 1.25
        /// and 1536x864, which is below a 1600x900 minimum. The maximum test uses raw pixels. Each
        /// limit is skipped unless both its X and Y are non-null.
        /// </summary>
        public static void CheckResolutionAndShowWarning(Window owner, float? minXRes, float? minYRes, float? maxXRes, float? maxYRes, string productType = "") {

            bool isArpsLite4K = false;

            // Only the too-high warning is suppressed for this product type; the too-low warning
            // still shows.
            if (productType == "TCMini4K")
            {
                // Arps lite uses a larger resolution so there shouldn't be a warning.
                isArpsLite4K = true;
            }

            bool isScreenResTooLow = false;
            bool isScreenResTooHigh = false;

            // Walks one copy of the list, so a refresh meanwhile cannot change its length.
            ReadOnlyCollection<Display> attachedDisplays = AttachedDisplays;
            for (int i = 0; i < attachedDisplays.Count; i++)
            {
                Display myDisp = attachedDisplays[i];
                if (myDisp.IsPrimaryDisplay && !myDisp.IsCaseDisplay())
                {
                    float dpiFactor = (myDisp.GetDPI() / 100.0f);

                    if (minXRes != null && minYRes != null)
                    {
                        if ((myDisp.CurrentDisplayMode.Width / dpiFactor) < minXRes || (myDisp.CurrentDisplayMode.Height/ dpiFactor) < minYRes)
                        {
                            isScreenResTooLow = true;
                        }
                    }

                    if (maxXRes != null && maxYRes != null)
                    {
                        if (myDisp.CurrentDisplayMode.Width > maxXRes || myDisp.CurrentDisplayMode.Height > maxYRes)
                        {
                            isScreenResTooHigh = true;
                        }
                    }
                }
            }

            // At most one message is shown, and too-low takes precedence over too-high. With no
            // owner, the message box is unowned.
            if (owner == null)
            {
                if (isScreenResTooLow)
                {
                    System.Windows.MessageBox.Show("Your screen's resolution is too low, or your DPI is set too high.  The resolution minimum width at 100% DPI is " + minXRes.ToString() + ". The resolution minimum height at 100% DPI is " + minYRes.ToString() + ".");
                }
                else if (isScreenResTooHigh && !isArpsLite4K)
                {
                    System.Windows.MessageBox.Show("Running your GPU at high resolutions may impact performance. For best results, the user interface requires a minimum resolution of 1600 x 900, and no more than 1920 x 1200 pixels.");
                }
            }
            else
            {
                if (isScreenResTooLow)
                {
                    System.Windows.MessageBox.Show(owner, "Your screen's resolution is too low, or your DPI is set too high.  The resolution minimum width at 100% DPI is " + minXRes.ToString() + ". The resolution minimum height at 100% DPI is " + minYRes.ToString() + ".");
                }
                else if (isScreenResTooHigh && !isArpsLite4K)
                {
                    System.Windows.MessageBox.Show(owner, "Running your GPU at high resolutions may impact performance. For best results, the user interface requires a minimum resolution of 1600 x 900, and no more than 1920 x 1200 pixels."); 
                }
            }

        }

        /// <summary>
        /// Finds the monitor nearest the window handle, takes that monitor's centre point and
        /// returns the first active display whose Bounds contain it. It falls back to
        /// PrimaryDisplay when nothing matches or any step throws.
        /// </summary>
        public static Display GetDisplayFromHandle(IntPtr handle)
        {
            try
            {

                var monitor = MONITORINFO.Empty;
                User32.GetMonitorInfo(User32.MonitorFromWindow(handle, MonitorOptions.MONITOR_DEFAULTTONEAREST), ref monitor);
                var activeDisplays = ActiveDisplays;
                // Worked example: monitor at left 1920 with width 1920 gives a midpoint X of 2880,
                // the centre of the second screen.
                float midPointY = monitor.Monitor.Top + monitor.Monitor.Height / 2.0f;
                float midPointX = monitor.Monitor.Left + monitor.Monitor.Width / 2.0f;
                var monitorMidPoint = new System.Drawing.Point((int)midPointX, (int)midPointY);

                foreach (var mon in activeDisplays)
                {
                    if (mon.CurrentDisplayMode.Bounds.Contains(monitorMidPoint))
                    {
                        return mon;
                    }
                }
            }
            catch
            {
            }
            return PrimaryDisplay;
        }
        /// <summary>
        /// Matches the Screen containing the window against the active displays by top-left corner
        /// only. Returns null when no corner matches.
        /// </summary>
        public static Display GetDisplayFromWindow(Window wind)
        {
            Display returnDisplay = null;
            System.Windows.Forms.Screen scn = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(wind).Handle);
            _DisplayChangeLock.WaitOne();
            foreach (var display in _ActiveDisplays)
            {
                if (scn.Bounds.Left == display.CurrentDisplayMode.Bounds.Left && scn.Bounds.Top == display.CurrentDisplayMode.Bounds.Top)
                {
                    returnDisplay = display;
                    break;
                }
            }
            _DisplayChangeLock.Release();

            return returnDisplay;
        }

        /// <summary>
        /// Returns the first active display whose Bounds contain the point, or null. Bounds are the
        /// snapshot stored in each DisplayMode.
        /// </summary>
        public static Display GetDisplayFromPoint(System.Drawing.Point point)
        {
            Display returnDisplay = null;
            _DisplayChangeLock.WaitOne();
            foreach (var display in _ActiveDisplays)
            {
                if (display.CurrentDisplayMode.Bounds.Contains(point))
                {
                    returnDisplay = display;
                }
                if (returnDisplay != null)
                {
                    break;
                }
            }
            _DisplayChangeLock.Release();
            return returnDisplay;
        }

        /// <summary>
        /// The cast truncates toward zero, so 1919.9 becomes 1919 and -0.5 becomes 0.
        /// </summary>
        public static Display GetDisplayFromPoint(System.Windows.Point point)
        {
            return GetDisplayFromPoint(new System.Drawing.Point((int)point.X, (int)point.Y));
        }

        public enum PanelPlacement
        {
            BottomOfTarget, RightOfTarget
        }

        /// <summary>
        /// Returns a screen position for the panel's top-left corner, below or to the right of the
        /// target, and keeps it on the display under the target or cursor. For example, on a
        /// 1920x1080 display with the main window at 0,0, a target at 100,1000 of size 80x30, and a
        /// 200x150 panel placed below: 1030+150 overflows, 100-200 is left of the display, so X is
        /// 180 and Y is 1000, and clamping gives 180,930.
        /// </summary>
        public static System.Windows.Point GetPlacementPointForPanel(FrameworkElement target, FrameworkElement panel, PanelPlacement panelPlacement = PanelPlacement.BottomOfTarget)
        {
            // We need to know the desired size of the panel
            panel.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));

            // By default, we're going to make this panel appear below the target at the point of the mouse, make
            // sure we don't hit the boundaries
            System.Windows.Point userRequestedPoint = new System.Windows.Point(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
            // userScreenPoint picks the display, and userRequestedPoint, relative to the main
            // window, drives the arithmetic below.
            System.Windows.Point userScreenPoint = userRequestedPoint;
            if (System.Windows.Application.Current == null || System.Windows.Application.Current.MainWindow == null)
            {
                // There is no current MainWindow, can't determine anything of importance here
                return userRequestedPoint;
            }

            Window mainWindow = System.Windows.Application.Current.MainWindow;
            // But, if the target we're trying to make this panel appear in is the main window,
            // let's get the position of the target, because it might not be at the top left of 
            // the window, and Cursor.Position is relative to the entire screen
            if (mainWindow == WpfUtilities.FindVisualParent<Window>(target))
            {
                userRequestedPoint = target.TransformToAncestor(mainWindow).Transform(new System.Windows.Point(0, 0));
                userScreenPoint = mainWindow.PointToScreen(userRequestedPoint);
            }
            else
            {
                // The cursor position is already on the screen; made relative to the main window,
                // adding the window's Left and Top below gives it back.
                userRequestedPoint = new System.Windows.Point(userRequestedPoint.X - mainWindow.Left, userRequestedPoint.Y - mainWindow.Top);
            }

            //Get the display from which we're trying to show the user this panel
            Display userDisplay = DisplayManager.GetDisplayFromPoint(userScreenPoint);
            // If the point lies on no known display, the primary's bounds are used.
            if (userDisplay == null)
            {
                userDisplay = DisplayManager.PrimaryDisplay;
            }

            //Get the X and Y limits of the display
            double panelLimitRight = userDisplay.CurrentDisplayMode.Left + userDisplay.CurrentDisplayMode.Width;
            double panelLimitBottom = userDisplay.CurrentDisplayMode.Top + userDisplay.CurrentDisplayMode.Height;
            double panelLimitLeft = userDisplay.CurrentDisplayMode.Left;
            double panelLimitTop = userDisplay.CurrentDisplayMode.Top;

            // Adds the main window's offset back, plus the target's width for right placement or
            // its height for bottom placement.
            double screenX = userRequestedPoint.X + System.Windows.Application.Current.MainWindow.Left + (panelPlacement == PanelPlacement.RightOfTarget ? target.ActualWidth : 0);
            double screenY = userRequestedPoint.Y + System.Windows.Application.Current.MainWindow.Top + (panelPlacement == PanelPlacement.RightOfTarget ? 0 : target.ActualHeight);

            // On overflow the panel is placed to the left of the target if it fits, otherwise just
            // to its right, level with the target's top.
            if ((panelPlacement == PanelPlacement.BottomOfTarget && (screenY + panel.DesiredSize.Height > panelLimitBottom)) || (panelPlacement == PanelPlacement.RightOfTarget && (screenX + panel.DesiredSize.Width > panelLimitRight)))
            {
                // Try to move the panel to the other side of the target
                if (userRequestedPoint.X + System.Windows.Application.Current.MainWindow.Left - panel.DesiredSize.Width >= panelLimitLeft)
                {
                    screenX = (userRequestedPoint.X + System.Windows.Application.Current.MainWindow.Left - panel.DesiredSize.Width);

                }
                else
                {
                    screenX = (userRequestedPoint.X + System.Windows.Application.Current.MainWindow.Left + target.ActualWidth);

                }
                screenY = (userRequestedPoint.Y + System.Windows.Application.Current.MainWindow.Top);
            }

            // Right and bottom limits are applied before left and top, so a panel larger than the
            // display ends up aligned to its left and top edges.
            screenX = Math.Min(panelLimitRight - panel.DesiredSize.Width, screenX);
            screenY = Math.Min(panelLimitBottom - panel.DesiredSize.Height, screenY);
            screenX = Math.Max(panelLimitLeft, screenX);
            screenY = Math.Max(panelLimitTop, screenY);

            return new System.Windows.Point(screenX, screenY);
        }

        /// <summary>
        /// Watcher loop. It polls every 100 ms and refreshes once changes have been quiet for 1.5
        /// seconds. An exception is dropped and the loop goes on.
        /// </summary>
        private static void Run()
        {
            while (true)
            {
                try
                {
                    var allowUpdates = GetAllowUpdates();
                    var lastUpdate = GetLastUpdateTime();

                    // 1.5 s is 15,000,000 ticks. Because each system event moves _LastUpdate
                    // forward, a burst of events causes one refresh 1.5 s after the last event.
                    if (allowUpdates && (DateTime.Now.Ticks - lastUpdate) >= (long)(1.5 * TimeSpan.TicksPerSecond))
                    {
                        UpdateDisplays();
                        // Cleared after the refresh, so the next refresh waits for another
                        // settings event or another UpdateDisplays call.
                        AllowUpdates(false);

                        bool layoutChanged;
                        bool isSettingForegroundWindow;

                        lock (SyncObject)
                        {
                            layoutChanged = _LayoutChanged;
                            isSettingForegroundWindow = _IsSettingForegroundWindow;
                            // Restarts the quiet period from the end of this refresh.
                            _LastUpdate = DateTime.Now.Ticks;
                        }

                        if (layoutChanged && !isSettingForegroundWindow)
                        {
                            lock (SyncObject)
                            {
                                _IsSettingForegroundWindow = true;
                                _LayoutChanged = false;
                            }
                        }

                        // Raised after every watcher refresh, whether or not anything changed.
                        // Dispatcher.Invoke is synchronous, so the watcher waits until the
                        // handlers finish.
                        if (DisplaySettingChanged != null && Application.Current != null)
                        {
                            var dispatcher = Application.Current.Dispatcher;
                            if (dispatcher.CheckAccess())
                            {
                                DisplaySettingChanged?.Invoke(null, EventArgs.Empty);
                            }
                            else
                            {
                                dispatcher.Invoke(DisplaySettingChanged, null, EventArgs.Empty);
                            }
                        }

                    }
                }
                catch (System.Exception)
                {
                }
                // Also reached after a swallowed exception, so a failing refresh is retried every
                // 100 ms while _AllowUpdate stays true.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Raises DisplaySettingChanged with the current data and does not refresh first.
        /// </summary>
        public static void ForceDisplayChangedEvent()
        {
            if (DisplaySettingChanged != null && Application.Current != null)
            {
                var dispatcher = Application.Current.Dispatcher;
                if (dispatcher.CheckAccess())
                {
                    DisplaySettingChanged.Invoke(null, EventArgs.Empty);
                }
                else
                {
                    dispatcher.Invoke(DisplaySettingChanged, null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Each of these getters and setters wraps a single field read or write in SyncObject.
        /// </summary>
        private static void SetLastChangeTime(long value)
        {
            lock (SyncObject)
            {
                _LastChange = value;
            }
        }

        private static long GetLastChangeTime()
        {
            long value = 0;
            lock (SyncObject)
            {
                value = _LastChange;
            }
            return value;
        }

        private static void SetLastUpdateTime(long value)
        {
            lock (SyncObject)
            {
                _LastUpdate = value;
            }
        }

        private static long GetLastUpdateTime()
        {
            long value = 0;
            lock (SyncObject)
            {
                value = _LastUpdate;
            }
            return value;
        }

        private static void SetLayoutChanged(bool value)
        {
            lock (SyncObject)
            {
                _LayoutChanged = value;
            }
        }

        private static bool GetLayoutChanged()
        {
            bool value = false;
            lock (SyncObject)
            {
                value = _LayoutChanged;
            }
            return value;
        }

        private static void AllowUpdates(bool value)
        {
            lock (SyncObject)
            {
                _AllowUpdate = value;
            }
        }

        private static bool GetAllowUpdates()
        {
            bool value = false;
            lock (SyncObject)
            {
                value = _AllowUpdate;
            }
            return value;
        }

        /// <summary>
        /// Linear search by exact DisplayName. It takes no lock and is called from UpdateDisplays
        /// while that method holds _DisplayChangeLock.
        /// </summary>
        private static Display GetDisplayFromName(string name)
        {
            Display returnDisplay = null;
            foreach (var display in _ActiveDisplays)
            {
                if (display.DisplayName == name)
                {
                    returnDisplay = display;
                    break;
                }
            }
            return returnDisplay;
        }

        /// <summary>
        /// Does no display work on the event thread; it only marks that a refresh is due and
        /// restarts the watcher's 1.5 s wait.
        /// </summary>
        private static void OnSystemDisplaySettingsChanged(object sender, EventArgs e)
        {
            lock (SyncObject)
            {
                _AllowUpdate = true;
                _LastUpdate = DateTime.Now.Ticks;
            }
        }
        #endregion
    }
}
