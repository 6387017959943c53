/*
 * Finds the newest installed Revit version from the 64-bit uninstall keys under
 * HKEY_LOCAL_MACHINE. Only subkey names that start and end with the fixed fragments in the query
 * are counted. The two characters after the prefix are taken and prefixed with "20" to form a year
 * string. Any failure leaves the default version.
 */
using System;
using System.Linq;
using Autodesk.Dorvanex.Diagnostics;
using Microsoft.Win32;

namespace Autodesk.C4R.PAC.Core.HelpingSystem
{
    public class InstalledRevitRegistryDetector : IInstalledRevitDetector
    {
        private const string DefaultLatestVersion = "2024";
        private readonly IRegistryAccessWrapper _registryAccessWrapper;
        private readonly ILog _logger;

        public InstalledRevitRegistryDetector(IRegistryAccessWrapper registryAccessWrapper, ILog logger)
        {
            _registryAccessWrapper = registryAccessWrapper;
            _logger = logger;
        }
        public string DetectLatestRevitVersion()
        {
            var latestVersion = DefaultLatestVersion;

            try
            {
                // Example: a matching key whose two characters after the prefix are "25" yields
                // "2025". Strings are ordered so that Last picks the highest year.
                var installedRevitVersions = _registryAccessWrapper.GetSubKeyNames(RegistryHive.LocalMachine,
                             RegistryView.Registry64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall")
                                                                   .Where(k => k.StartsWith("{7346B4A0-") &&
                                                                               k.EndsWith(
                                                                                   "00-0510-0000-705C0D862004}"))
                                                                   .Select(key => key.Substring("{7346B4A0-".Length, 2))
                                                                   .Select(key => "20" + key)
                                                                   .OrderBy(key => key);
                // Last throws InvalidOperationException when no key matches. That, like any
                // registry error, is caught below and leaves the default.
                latestVersion = installedRevitVersions.Last();

                 // The LINQ query is deferred, so string.Join enumerates it again and re-reads the
                 // registry.
                 _logger.Debug($"Init help system. Revit versions installed: {string.Join(",", installedRevitVersions)}. The latest is {latestVersion}");
                
            }
            catch (Exception e)
            {
                _logger.Warn($"Unable to detect the latest version of Revit: {e.Message}. Use 2024 as default.");
            }

            return latestVersion;
        }
    }

}
