/*
 * Configuration element holding the path and query for fetching a single project of the current
 * user.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API to get a project of the current user
    /// </summary>
    internal class GetProjectRestAPIElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = false, DefaultValue = "communities/api/user/community")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        }

        /// <summary>
        /// The {0} placeholder fills the community value, and mode=all is always included.
        /// </summary>
        [ConfigurationProperty("query", IsRequired = false, DefaultValue = "community={0}&mode=all")]
        public string Query
        {
            get
            {
                return (string)this["query"];
            }
        } 
    }
}
