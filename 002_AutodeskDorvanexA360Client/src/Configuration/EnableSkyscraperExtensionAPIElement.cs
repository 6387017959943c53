/*
 * Configuration element holding the path and query used to enable the extension, with the same
 * defaults as the check element: "login/api/sites" and an empty query.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API end point for enable skyscraper extension 
    /// </summary>
    internal class EnableSkyscraperExtensionAPIElement : ConfigurationElement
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
        /// When left empty, no query parameters are added unless configured.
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
