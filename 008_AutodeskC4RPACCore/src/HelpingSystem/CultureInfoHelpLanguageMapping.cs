/*
 * Maps a CultureInfo to a three-letter help language code. Only languages listed in the
 * multi-culture list are keyed by their five-character region form; all others use the two-letter
 * language prefix. Unmatched keys fall back to ENU.
 */
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Extensions;

namespace Autodesk.C4R.PAC.Core.HelpingSystem
{
    public static class CultureInfoHelpLanguageMapping
    {
        private const string DefaultLanguage = "ENU";

        public static string ToHelpLanguage(this CultureInfo cultureInfo)
        {
            Check.IsNotNull(cultureInfo, nameof(cultureInfo));

            // Example: "zh-TW" stays "zh-TW" and maps to CHT, while "de-AT" is cut to "de" and
            // maps to DEU. "sv-SE" becomes "sv", which is not in the table, so ENU is returned.
            var cultureName = _multiculturedLangs.Contains(cultureInfo.Name.Substring(0, 2))?
                                              cultureInfo.Name.Substring(0, 5):
                                              cultureInfo.Name.Substring(0, 2);

            return _languages.TryGetValue(cultureName, out var helpLanguage)? helpLanguage : DefaultLanguage;
        }

        private static readonly Dictionary<string, string> _languages = new Dictionary<string, string>
        {
            {"zh-CN", "CHS"},
            {"zh-TW", "CHT"},
            {"cs", "CSY"},
            {"de", "DEU"},
            {"es", "ESP"},
            {"fr", "FRA"},
            {"it", "ITA"},
            {"ja", "JPN"},
            {"ko", "KOR"},
            {"pl", "PLK"},
            {"pt", "PTB"},
            {"ru", "RUS"},
            {"en", "ENU"}
        };

        private static List<string> _multiculturedLangs = new List<string>() {"zh"};
    }
}
