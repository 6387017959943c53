using SmartMonkeyDB.Interface;
using System;

namespace SmartMonkeyDB.Utilities
{
    public class UILessDBProxy : IDBProxy
    {
        public void Invoke(Action action)
        {
            action();
        }

        public void BeginInvoke(Action action)
        {
            action();
        }
    }
}
