/*
 * Configuration element holding two path templates, one for sites and one for hubs, plus an
 * identifier string; each attribute is optional and falls back to its default.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{

	/// <summary>
    /// API to get sites and hubs
    /// </summary>
    internal class GetHubsRestAPIElement : ConfigurationElement
    {
        /// <summary>
        /// The {0} placeholder sits inside the accounts segment, so formatting with an account
        /// identifier yields a path such as "login/api/accounts/X/sites".
        /// </summary>
        [ConfigurationProperty("siteapi-path", IsRequired = false, DefaultValue="login/api/accounts/{0}/sites")]
        public string SiteAPIPath
        {
            get
            {
                return (string)this["siteapi-path"];
            }
        }

        [ConfigurationProperty("hubapi-path", IsRequired = false, DefaultValue = "login/api/hubs")]
        public string HubAPIPath
        {
            get
            {
                return (string)this["hubapi-path"];
            }
        }

        [ConfigurationProperty("myid", IsRequired = false, DefaultValue = "@me")]
        public string MyId
        {
            get
            {
                return (string)this["myid"];
            }
        }
    }
}
