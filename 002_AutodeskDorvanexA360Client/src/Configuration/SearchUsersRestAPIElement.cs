/*
 * Configuration element holding the path and query templates for user search.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    internal class SearchUsersRestAPIElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = false, DefaultValue="search/services/search")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        }

        /// <summary>
        /// The placeholder order is {0} for the search text, {1} for the start index and {2} for
        /// the count, so arguments must be supplied in that order.
        /// </summary>
        [ConfigurationProperty("query", IsRequired = false, DefaultValue = "t=PROFILE&q={0}&sort=Relevance&startIndex={1}&count={2}&facet=false")]
        public string Query
        {
            get
            {
                return (string)this["query"];
            }
        } 
    }
}
