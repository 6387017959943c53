/*
 * Thin wrapper that opens a registry base key and returns a subkey's child key names. When the
 * subkey does not exist, OpenSubKey returns null and the call throws.
 */
using Microsoft.Win32;

namespace Autodesk.C4R.PAC.Core.HelpingSystem
{
    public class RegistryAccessWrapper : IRegistryAccessWrapper
    {
        public string[] GetSubKeyNames(RegistryHive hKey, RegistryView view, string keyName)
        {
            using (var registryKey = RegistryKey.OpenBaseKey(hKey, view))
            using (var subKey = registryKey.OpenSubKey(keyName))
            {
                return subKey.GetSubKeyNames();
            }
        }
    }
}
