using System;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Periodic model sync timer. It must be disposed to stop its timer.
    /// </summary>
    public interface IPacTimer : IDisposable
    {
        /// <summary>
        /// Takes the configured value for the polling frequency (in seconds) and calculates 
        /// the random buffer, then starts the countdown timer
        /// </summary>
        void StartTimer();

        /// <summary>
        /// Also starts the next tick when it finishes.
        /// </summary>
        void TimerElapsed(Object sender, System.Timers.ElapsedEventArgs e);
    }
}
