/*
 * Removes one observer from a shared concurrent dictionary when disposed, using the key it was
 * given. The type parameter is named ActivityInfo, so inside this class that name means the
 * generic argument, not a concrete type.
 */
using System;
using System.Collections.Concurrent;

namespace Autodesk.C4R.PAC.Core
{
    public class Unsubscriber<ActivityInfo> : IDisposable
    {
        private readonly ConcurrentDictionary<Guid, IObserver<ActivityInfo>> _observers;
        private Guid _key;
        private bool _disposed = false;

        public Unsubscriber(ConcurrentDictionary<Guid, IObserver<ActivityInfo>> observers, Guid key)
        {
            _observers = observers;
            _key = key;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                IObserver<ActivityInfo> observer;
                // TryRemove ignores a missing key, and the _disposed flag makes repeated Dispose
                // calls do nothing.
                _observers.TryRemove(_key, out observer);
            }

            _disposed = true;
        }
    }
}
