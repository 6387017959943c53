/*
 * Derived strategies implement Execute and override only the observer callbacks they use, since
 * the base versions do nothing. Pause and Resume only flip a flag that derived code has to check
 * itself.
 */
using System;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Base of the strategies: observes the activity manager from construction until disposed, and
    /// keeps the paused state.
    /// </summary>
    public abstract class AbstractStrategy : IPacStrategy
    {
        protected bool _isPaused;
        private IDisposable _subscription;

        /// <summary>
        /// Without an activity manager no subscription is made, so disposing releases nothing.
        /// </summary>
        protected AbstractStrategy()
        {
        }

        protected AbstractStrategy(IActivityManager activityManager)
        {
            _subscription = activityManager.Subscribe(this);
        }

        public abstract void Execute();

        public virtual void OnNext(ActivityInfo value)
        {
        }

        public virtual void OnError(Exception error)
        {
        }

        public virtual void OnCompleted()
        {
        }

        public virtual void Pause()
        {
            _isPaused = true;
        }

        public virtual void Resume()
        {
            _isPaused = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulling the subscription after disposing it makes a second Dispose a no-op; with
        /// disposing false nothing is released.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _subscription?.Dispose();
                _subscription = null;
            }
        }
    }
}
