/*
 * Coalesces file add and delete notifications into a periodic FileSystemEventOccurred event.
 * FileAdded and FileDeleted only set a flag under a lock. A timer firing every
 * PollFilesystemEventsIntervalSec seconds reads and clears that flag. The event is raised when the
 * flag was set, or when TrimFrequencySec has passed since the last raise, so subscribers also get
 * a steady heartbeat. The timer starts in the constructor, and Dispose stops further callbacks.
 */
using System;
using System.Timers;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.Extensions;

namespace Autodesk.C4R.PAC.Core.FilesystemUtils
{
    public sealed class FilesystemEventsMonitor : IFilesystemEventsMonitor, IDisposable
    {
        private readonly int _trimFrequencySec;
        private readonly Timer _timer;
        private readonly object _syncBlock;
        private bool _eventsOccured;
        /// <summary>
        /// Initialised at construction, so the first heartbeat raise comes TrimFrequencySec after
        /// startup unless file events arrive sooner.
        /// </summary>
        private DateTime _lastCacheSizeRecalcTime = DateTime.UtcNow;

        public FilesystemEventsMonitor(ISettingsManager settingsManager)
        {
            Check.IsNotNull(settingsManager, nameof(settingsManager));

            _syncBlock = new object();
            _eventsOccured = false;
            var fsEventsPollPeriodMs = settingsManager.PollFilesystemEventsIntervalSec*1000;
            _trimFrequencySec = settingsManager.TrimFrequencySec;
           
            _timer = new Timer
            {
                Interval = fsEventsPollPeriodMs
            };
            _timer.Elapsed += OnTimerElapsed;
            _timer.Start();
        }

        public event EventHandler<EventArgs> FileSystemEventOccurred;

        public void FileAdded()
        {
            lock (_syncBlock)
            {
                _eventsOccured = true;
            }
        }

        public void FileDeleted()
        {
            lock (_syncBlock)
            {
                _eventsOccured = true;
            }
        }
        internal void CheckEvents()
        {
            bool eventOccured;
            lock (_syncBlock)
            {
                 // Reading and clearing happen under the same lock. Any notification that arrives
                 // after this point stays set for the next tick instead of being lost.
                 eventOccured = _eventsOccured;
                _eventsOccured = false;
            }

            // Example: with a 5 s poll and a 300 s trim frequency, an idle cache still raises the
            // event roughly every 300 s, while a file change is reported within about 5 s.
            if (eventOccured || _lastCacheSizeRecalcTime.AddSeconds(_trimFrequencySec) < DateTime.UtcNow)
            {
                FileSystemEventOccurred?.Invoke(this, EventArgs.Empty);
                // The timestamp is set after the handlers return, so a slow handler pushes the
                // next heartbeat back by its own run time.
                _lastCacheSizeRecalcTime = DateTime.UtcNow;
            }
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer while CheckEvents runs keeps callbacks from overlapping when
            // handlers take longer than the poll interval. The finally block restarts it even if a
            // handler throws.
            _timer.Stop();
            try
            {
                CheckEvents();
            }
            finally
            {
                _timer.Start();
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
