using Autodesk.Dorvanex.Net.Http;

namespace Autodesk.C4R.Client.FeatureFlags.Model
{
    /// <summary>
    /// Service response that sends back whether the specified feature/namespace combination is enabled.
    /// </summary>
    public class FeatureFlagsEnabledResponse : RestServiceResponse
    {
        /// <summary>
        /// Indicates whether or not the specified feature is enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// IsEnabled defaults to false until the response marshaller sets it.
        /// </summary>
        public FeatureFlagsEnabledResponse() : base() { }
    }
}
