/*
 * Each Create builds a new MemoryCache from the name and config and hides it behind a private
 * wrapper that forwards every call unchanged. Disposing the wrapper disposes the cache.
 */
using System.Collections.Specialized;
using System.Runtime.Caching;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Creates <see cref="IMemoryCache"/>s over <see cref="MemoryCache"/>.
    /// </summary>
    public class MemoryCacheFactory : IMemoryCacheFactory
    {
        public IMemoryCache Create(string name, NameValueCollection config)
        {
            return new MemoryCacheWrapper(new MemoryCache(name, config));
        }

        private class MemoryCacheWrapper : IMemoryCache
        {
            private readonly MemoryCache _cache;

            public MemoryCacheWrapper(MemoryCache cache)
            {
                _cache = cache;
            }

            /// <summary>
            /// MemoryCache.Add returns false and keeps the existing entry when the key is already
            /// present.
            /// </summary>
            public bool Add(CacheItem cacheItem, CacheItemPolicy cacheItemPolicy) => _cache.Add(cacheItem, cacheItemPolicy);

            public bool Contains(string key) => _cache.Contains(key);

            public object Remove(string key) => _cache.Remove(key);

            public void Dispose() => _cache.Dispose();
        }
    }
}
