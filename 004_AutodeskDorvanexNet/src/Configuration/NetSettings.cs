using Autodesk.Dorvanex.Http;

namespace Autodesk.Dorvanex.Net.Configuration
{
    /// <summary>
    /// Accessor class for HTTP group
    /// </summary>
    internal class NetSettings
    {
        /// <summary>
        /// Gets the HttpSection
        /// </summary>
        public static HttpSection Section
        {
            get
            {
                var section = Dorvanex.Configuration.Settings.GetSection<HttpSection>("httpSettings");
                // A missing httpSettings section yields an empty section, so callers get defaults
                // instead of null.
                return section == null ? new HttpSection() : section;
            }
        }

        /// <summary>
        /// Gets the retry options of the section's retry element, or the default exponential ones
        /// when it has none.
        /// </summary>
        public static RetryOptions RetryOptions
        {
            get
            {
                var retry = Section.Retry;
                if (!retry.ElementInformation.IsPresent)
                {
                    return RetryOptions.DefaultExponential;
                }

                return new RetryOptions
                {
                    RetryStrategyType = retry.Strategy,
                    RetryCount = retry.RetryCount,
                    MinBackoff = retry.MinBackoff,
                    MaxBackoff = retry.MaxBackoff,
                    Backoff = retry.Backoff,
                    RetryInterval = retry.RetryInterval,
                    RetryIncrement = retry.RetryIncrement
                };
            }
        }
    }
}
