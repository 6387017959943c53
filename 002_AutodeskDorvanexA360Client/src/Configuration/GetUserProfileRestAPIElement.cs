/*
 * Configuration element holding the path and query for reading a user profile.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API to get user profile
    /// </summary>
    internal class GetUserProfileRestAPIElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = false, DefaultValue="portal/api/profile")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        }

        /// <summary>
        /// The single {0} placeholder fills accountId, and the other parameters are fixed text.
        /// </summary>
        [ConfigurationProperty("query", IsRequired = false, DefaultValue = "name=profilepage&accountId={0}&includeEmptyItems=false")]
        public string Query
        {
            get
            {
                return (string)this["query"];
            }
        } 
    }
}
