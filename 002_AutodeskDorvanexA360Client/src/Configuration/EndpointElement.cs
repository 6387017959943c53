/*
 * Configuration element describing the service host as separate scheme, host and port attributes,
 * each optional and falling back to its declared default.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    internal class EndpointElement : ConfigurationElement
    {
        [ConfigurationProperty("scheme", IsRequired = false, DefaultValue = "https")]
        public string Scheme
        {
            get
            {
                return (string)this["scheme"];
            }
        }

        [ConfigurationProperty("host", IsRequired = false, DefaultValue = "login.hub-service.example")]
        public string Host
        {
            get
            {
                return (string)this["host"];
            }
        }

        /// <summary>
        /// The port defaults to -1, which System.UriBuilder takes as the scheme's default port, for
        /// example 443 for https.
        /// </summary>
        [ConfigurationProperty("port", IsRequired = false, DefaultValue = -1)]
        public int Port
        {
            get
            {
                return (int)this["port"];
            }
        }
    }
}
