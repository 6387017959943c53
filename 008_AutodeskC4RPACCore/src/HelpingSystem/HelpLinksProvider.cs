/*
 * Builds localized help page URIs. The help endpoint comes from the cloud config's help section,
 * or falls back to a built-in default when that lookup fails in any way. The latest installed
 * Revit version is detected once at construction. The culture is mapped to a help language code
 * for each request.
 */
using System;
using System.Globalization;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Http;
using Autodesk.C4R.PAC.Core.Settings.Exceptions;
using Autodesk.Extensions;

namespace Autodesk.C4R.PAC.Core.HelpingSystem
{
    public class HelpLinksProvider : IHelpLinksProvider
    {
        private const string DefaultHelpEndpoint = "https://help.example/";
        private const string EndpointItem = "endpoint";
        private readonly string _helpEndpoint;
        private readonly ILog _logger;
        private readonly CultureInfo _cultureInfo;
        private readonly string _latestRevitVersion;

        public HelpLinksProvider(ICloudConfigClient cloudConfigClient, ILog logger,
                          IInstalledRevitDetector installedRevitDetector, CultureInfo cultureInfo)
        {
            Check.IsNotNull(cloudConfigClient, nameof(cloudConfigClient));
            Check.IsNotNull(logger, nameof(logger));
            Check.IsNotNull(installedRevitDetector, nameof(installedRevitDetector));
            Check.IsNotNull(cultureInfo, nameof(cultureInfo));
            _logger   = logger;
            _cultureInfo = cultureInfo;
            // The default is assigned first, so the endpoint is usable and the warning can report
            // it if the cloud lookup throws.
            _helpEndpoint = DefaultHelpEndpoint;
            _latestRevitVersion = installedRevitDetector.DetectLatestRevitVersion();
            try
            {
                // Any exception from the config client or from GetHelpEndpoint is caught and
                // logged, so construction never fails on a missing or empty help configuration.
                _helpEndpoint = GetHelpEndpoint(cloudConfigClient);
                _logger.Debug($"Help endpoint is {_helpEndpoint}");
            }
            catch (Exception e)
            {
                _logger.Warn($"Unable to obtain help endpoint {e.Message}. Use the default: {_helpEndpoint}.");
            }
        }
        public Uri GetHelpUri(string itemId)
        {
            // The id is prefixed and upper-cased invariantly, so "abc-1" becomes "GUID-ABC-1".
            var id = ($"GUID-{itemId}").ToUpper(CultureInfo.InvariantCulture);
            var lang = _cultureInfo.ToHelpLanguage();
            // The result has the shape endpoint/view/RVT/{version}/{lang}?guid={id}. For example,
            // version 2024 with German gives …/view/RVT/2024/DEU?guid=GUID-ABC-1.
            var uriStringBuilder = new UriStringBuilder(_helpEndpoint)
            {
                PathComponents = {"view", "RVT", _latestRevitVersion, lang },
                QueryComponents = { {"guid", id } }
            };

            return uriStringBuilder.ToUri();
        }

        private string GetHelpEndpoint(ICloudConfigClient cloudConfigClient)
        {
            var pacHelp = cloudConfigClient.GetPacHelp();

            if (pacHelp == null)
            {
                throw new HelpConfigurationException("No Help section in Revit config found");
            }

            // The TryGetValue result is not checked. A missing key leaves the value null, which
            // the empty check below turns into an exception.
            pacHelp.TryGetValue(EndpointItem, out var helpEndpointUri);
            if (string.IsNullOrEmpty(helpEndpointUri?.ToString()))
            {
                throw new HelpConfigurationException("Help endpoint is empty");
            }

            return helpEndpointUri.ToString();
        }
    }
}
