using SmartMonkeyDB.Interface;
using System;
using System.Windows.Threading;

namespace SmartMonkeyDB.Utilities
{
    public class UIDBProxy : IDBProxy
    {
        private Dispatcher _dispatcher;
        public UIDBProxy(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void Invoke(Action action)
        {
            _dispatcher.Invoke(action);
        }

        public void BeginInvoke(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }
    }
}
