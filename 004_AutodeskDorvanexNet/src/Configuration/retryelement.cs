using System;
using System.Configuration;
using Autodesk.Dorvanex.Http;

namespace Autodesk.Dorvanex.Net.Configuration
{
    /// <summary>
    /// Configuration for a retry policy
    /// </summary>
    public class RetryElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the strategy.
        /// </summary>
        [ConfigurationProperty("strategy", IsRequired = true)]
        public RetryStrategyType Strategy
        {
            get
            {
                // Strategy is required, so a retry element without it fails when the configuration
                // is loaded.
                return (RetryStrategyType)this["strategy"];
            }
        }

        /// <summary>
        /// Gets the backoff.
        /// </summary>
        [ConfigurationProperty("backoff", IsRequired = false, DefaultValue = "00:00:01.650")]
        public TimeSpan Backoff
        {
            get
            {
                // The default string is converted to a TimeSpan: 1.65 seconds.
                return (TimeSpan)this["backoff"];
            }
        }

        /// <summary>
        /// Gets the max backoff.
        /// </summary>
        [ConfigurationProperty("maxBackoff", IsRequired = false, DefaultValue = "00:00:05")]
        public TimeSpan MaxBackoff
        {
            get
            {
                // Defaults to 5 seconds.
                return (TimeSpan)this["maxBackoff"];
            }
        }

        /// <summary>
        /// Gets the min backoff.
        /// </summary>
        [ConfigurationProperty("minBackoff", IsRequired = false, DefaultValue = "00:00:00.200")]
        public TimeSpan MinBackoff
        {
            get
            {
                // Defaults to 200 ms, the same as RetryIncrement and RetryInterval.
                return (TimeSpan)this["minBackoff"];
            }
        }

        /// <summary>
        /// Gets the retry count.
        /// </summary>
        [ConfigurationProperty("retryCount", IsRequired = false, DefaultValue = 3)]
        public int RetryCount
        {
            get
            {
                // Defaults to 3 retries when the attribute is left out.
                return (int)this["retryCount"];
            }
        }

        /// <summary>
        /// Gets the retry delta.
        /// </summary>
        [ConfigurationProperty("retryIncrement", IsRequired = false, DefaultValue = "00:00:00.200")]
        public TimeSpan RetryIncrement
        {
            get
            {
                // Defaults to 200 ms.
                return (TimeSpan)this["retryIncrement"];
            }
        }

        /// <summary>
        /// Gets the retry interval.
        /// </summary>
        [ConfigurationProperty("retryInterval", IsRequired = false, DefaultValue = "00:00:00.200")]
        public TimeSpan RetryInterval
        {
            get
            {
                // Defaults to 200 ms.
                return (TimeSpan)this["retryInterval"];
            }
        }
    }
}
