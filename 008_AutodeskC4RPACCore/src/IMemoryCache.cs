using System;
using System.Collections.Specialized;
using System.Runtime.Caching;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Memory cache interface (abstraction of .net objectCache)
    /// </summary>
    public interface IMemoryCache : IDisposable
    {
        /// <summary>
        /// Add cache item to memory cache
        /// </summary>
        /// <param name="cacheItem">Cache item </param>
        /// <param name="cacheItemPolicy">Cache item policy(Defines how long cache item will stay in cache)</param>
        /// <returns>True, if item was added</returns>
        bool Add(CacheItem cacheItem, CacheItemPolicy cacheItemPolicy);

        /// <summary>
        /// Checks if memory cache contains item under the key 
        /// </summary>
        /// <param name="key">Cache item key</param>
        /// <returns>True, if item with given key exists</returns>
        bool Contains(string key);

        /// <summary>
        /// Removes cache item from memory cache by key
        /// </summary>
        /// <param name="key">Key for item to remove</param>
        /// <returns>Item which was removed</returns>
        object Remove(string key);
    }

    /// <summary>
    /// Factory interface to hide .net framework creation of memory caches, which is cumbersom
    /// </summary>
    public interface IMemoryCacheFactory
    {
        /// <summary>
        /// Initializes the object cache.
        /// </summary>
        /// <param name="name">The cache name</param>
        /// <param name="config">An additional configuration</param>
        /// <returns>The .net memory cache</returns>
        IMemoryCache Create(string name, NameValueCollection config);
    }
}
