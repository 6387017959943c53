/*
 * Configuration element holding the path and query used to check the extension. Both attributes
 * are optional: the path defaults to "login/api/sites", with no leading slash.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API end point for enable skyscraper extension
    /// </summary>
    internal class CheckSkyscraperExtensionAPIElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = false, DefaultValue = "login/api/sites")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        }

        /// <summary>
        /// The query defaults to an empty string, so an unconfigured query carries no parameters.
        /// </summary>
        [ConfigurationProperty("query", IsRequired = false, DefaultValue = "")]
        public string Query
        {
            get
            {
                return (string)this["query"];
            }
        }
    }
}
