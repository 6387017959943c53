using System.Configuration;

namespace Autodesk.Dorvanex.Net.Configuration
{
    /// <summary>
    /// Configuration section for Http
    /// </summary>
    public class HttpSection : ConfigurationSection
    {
        /// <summary>
        /// Gets the retry policy.
        /// </summary>
        [ConfigurationProperty("retry", IsRequired = false)]
        public RetryElement Retry
        {
            get
            {
                // The element is optional in configuration, so its attribute defaults apply when
                // it is left out.
                return (RetryElement)this["retry"];
            }
        }
    }
}
