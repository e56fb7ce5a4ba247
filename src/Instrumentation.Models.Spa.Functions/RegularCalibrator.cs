using System;
using System.Threading;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// Keeps the time of the regular calibration: while enabled and not suspended, it signals
    /// Alarmed and calls the callback every period. The callback decides when to calibrate;
    /// Calibrate runs the enabled items one after the other.
    /// </summary>
    public class RegularCalibrator : IDisposable
    {
        public delegate void Callback(RegularCalibrator calibrator);

        private object sync = new object();
        private Callback callback;
        private ICalibrationItem[] items;
        private Timer timer;
        private AutoResetEvent alarmed = new AutoResetEvent(false);
        private TimeSpan period = TimeSpan.FromMinutes(30);
        private bool enabled;
        private bool suspending;
        private volatile bool aborting;

        public RegularCalibrator(Callback callback, ICalibrationItem[] items)
        {
            this.callback = callback;
            this.items = items;
            timer = new Timer(OnTimer);
        }

        public TimeSpan Period
        {
            get { return period; }
            set { lock (sync) { period = value; Schedule(); } }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { lock (sync) { enabled = value; Schedule(); } }
        }

        public bool Suspending => suspending;

        public AutoResetEvent Alarmed => alarmed;

        /// <summary>
        /// False when already suspended.
        /// </summary>
        public bool Suspend() => SetSuspending(true);

        /// <summary>
        /// False when not suspended; otherwise the next call comes a full period later.
        /// </summary>
        public bool Resume() => SetSuspending(false);

        /// <summary>
        /// Calibrates the enabled items in turn; an abort takes effect when the running item ends.
        /// </summary>
        public void Calibrate()
        {
            aborting = false;
            foreach (ICalibrationItem item in items)
            {
                if (aborting) { break; }
                if (item.Enabled) { item.Calibrate(); }
            }
        }

        public void Abort() => aborting = true;

        public void Dispose()
        {
            lock (sync)
            {
                // A tick already under way then finds the calibrator disabled.
                enabled = false;
                timer.Dispose();
                alarmed.Close();
            }
        }

        private bool SetSuspending(bool suspend)
        {
            lock (sync)
            {
                if (suspending == suspend) { return false; }
                suspending = suspend;
                Schedule();
                return true;
            }
        }

        private void Schedule()
        {
            if (enabled && !suspending) { timer.Change(period, period); }
            else { timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan); }
        }

        private void OnTimer(object state)
        {
            lock (sync)
            {
                if (!enabled || suspending) { return; }
                alarmed.Set();
            }
            callback(this);
        }
    }
}
