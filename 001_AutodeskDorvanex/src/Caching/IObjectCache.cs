using System;

namespace Autodesk.Dorvanex.Caching
{
    /// <summary>
    ///     A cache of objects by key, each kept for a given time.
    /// </summary>
    public interface IObjectCache
    {
        /// <summary>
        ///     The cached value, or default(T) when there is none of that type.
        /// </summary>
        T Get<T>(string key);

        void Set(string key, object value, TimeSpan expiration);
    }
}
