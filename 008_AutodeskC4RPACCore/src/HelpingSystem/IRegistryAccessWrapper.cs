using Microsoft.Win32;

namespace Autodesk.C4R.PAC.Core.HelpingSystem
{
    /// <summary>
    /// Interface of registry access wrapper. This class makes easier to Stub\Mock external registry access.
    /// </summary>
    public interface IRegistryAccessWrapper
    {
        /// <summary>
        /// Returns sub keys for given key name.
        /// </summary>
        /// <param name="hKey">Registry hive.</param>
        /// <param name="view">Registry view.</param>
        /// <param name="keyName">Key name.</param>
        /// <returns>List of sub keys or null if key not exists.</returns>
        string[] GetSubKeyNames(RegistryHive hKey, RegistryView view, string keyName);
    }
}
