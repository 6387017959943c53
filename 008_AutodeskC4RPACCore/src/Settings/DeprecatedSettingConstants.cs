/*
 * Exposes the names of two cloud configuration settings as one read-only list; AsReadOnly wraps
 * the list so callers can't add or remove names.
 */
using System.Collections.Generic;

namespace Autodesk.C4R.PAC.Core.Settings
{
    public static class DeprecatedSettingConstants
    {
        private const string DiskCacheLimitName = "diskCacheLimitMB";
        private const string QueueDepthName = "queueDepth";

        public static readonly IReadOnlyList<string> CloudConfigSettingsForOldPACs = new List<string>
        {
            DiskCacheLimitName,
            QueueDepthName,
        }.AsReadOnly();
    }
}
