/*
 * Shares one static IDBProxy that starts as a UILessDBProxy. Assigning it replaces the proxy for
 * all later readers, and debug builds assert it is not null when read.
 */
using SmartMonkeyDB.Utilities;
using System.Diagnostics;

namespace SmartMonkeyDB.Interface
{
    public class DBProxyHelper
    {
        private static IDBProxy _proxy = new UILessDBProxy();

        public static IDBProxy DBProxy
        {
            get
            {
                Debug.Assert(_proxy != null);
                return _proxy;
            }
            set
            {
                _proxy = value;
            }
        }
    }
}
