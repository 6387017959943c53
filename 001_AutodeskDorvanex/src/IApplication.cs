using System.Collections.Generic;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     A single application encapsulating a piece of functionality. 
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        ///     Performs initialization with the given properties.
        /// </summary>
        void Initialize(IDictionary<string, object> properties);
    }
}
