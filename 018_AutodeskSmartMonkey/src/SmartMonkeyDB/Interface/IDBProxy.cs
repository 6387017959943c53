using System;

namespace SmartMonkeyDB.Interface
{
    // a proxy the database used to interact with others
    public interface IDBProxy
    {
        // invoke changing the shared data by synchronously
        void Invoke(Action action);

        // invoke changing the shared data by asynchronously
        void BeginInvoke(Action action);
    }
}
