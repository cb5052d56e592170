using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Framework.UI
{
    /// <summary>Monitors dispatcher invocations to see if the main thread stops checking in. Application.Current must not be null.</summary>
    public class UiBlockDetector
    {
        static Timer _timer;

        /// <summary>The constructor establishes a watcher that should ping approximately every 10ms. If more than X ms passes before checking in, the watch is reset.</summary>
        /// <param name="maxFreezeTimeInMilliseconds">Time in ms</param>
        public UiBlockDetector(
            int maxFreezeTimeInMilliseconds = 300)
        {
            // Restarted by the UI thread and read by the timer thread, hence the lock around both.
            var sw = new Stopwatch();

            // Send is the highest dispatcher priority, so this tick runs as soon as the UI thread
            // gets back to its dispatcher.
            new DispatcherTimer(
                TimeSpan.FromMilliseconds(10),
                DispatcherPriority.Send,
                (sender, args) =>
                {
                    lock (sw)
                    {
                        sw.Restart();
                    }
                },
                Application.Current.Dispatcher);

            // Checks every 10 ms on a pool thread; elapsed time above the limit means the UI
            // thread has not ticked for that long, and the watch is then restarted.
            _timer = new Timer(
                state =>
                {
                    lock (sw)
                    {
                        if (sw.ElapsedMilliseconds > maxFreezeTimeInMilliseconds)
                        {
                            sw.Restart();
                        }
                    }
                },
                null,
                TimeSpan.FromMilliseconds(0),
                TimeSpan.FromMilliseconds(10));
        }
    }
}
