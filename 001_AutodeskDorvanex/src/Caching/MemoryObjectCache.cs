/*
 * Keeps objects in one named in-process MemoryCache, each expiring at a fixed time, and hands back
 * only values of the asked type.
 */
using System;
using System.Runtime.Caching;

namespace Autodesk.Dorvanex.Caching
{
    /// <summary>
    ///     The in-process object cache registered by default.
    /// </summary>
    public class MemoryObjectCache : IObjectCache
    {
        private readonly MemoryCache _cache = new MemoryCache("Dorvanex");

        public T Get<T>(string key)
        {
            var value = _cache.Get(key);
            // A missing key, or a value of some other type, gives default(T) rather than throwing.
            return value is T ? (T)value : default(T);
        }

        public void Set(string key, object value, TimeSpan expiration)
        {
            _cache.Set(key, value, DateTimeOffset.UtcNow.Add(expiration));
        }
    }
}
