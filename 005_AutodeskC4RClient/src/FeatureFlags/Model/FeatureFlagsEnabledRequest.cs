using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Net.Http;

namespace Autodesk.C4R.Client.FeatureFlags.Model
{
    /// <summary>
    /// Service request that asks the feature flags service for a response to a specified feature/namespace combination.
    /// </summary>
    public class FeatureFlagsEnabledRequest : RestServiceRequest
    {

        /// <summary>
        /// Namespace within which the specified feature is inserted.
        /// </summary>
        public string Namespace { get; set; }

        /// <summary>
        /// Feature within the specified namespace, to be queried in the server.
        /// </summary>
        public string FeatureFlagName { get; set; }

        /// <summary>
        /// The server may not necessarily have a feature into which you can make queries, and
        /// this value returned to fill in that case.
        /// </summary>
        public bool? DefaultResult { get; set; }

        /// <summary>
        /// The namespace defaults to the configured constant; when that constant is missing or
        /// blank, Namespace stays null.
        /// </summary>
        public FeatureFlagsEnabledRequest() : base()
        {
            ConstantElement featureNamespace = Settings.GeneralSettings.Constants.GetConstant("FeatureFlagNamespace");
            if(featureNamespace != null && !string.IsNullOrWhiteSpace(featureNamespace.Value))
            {
                Namespace = featureNamespace.Value;
            }
        }

        /// <summary>
        /// Chains to the default constructor so the configured namespace still applies.
        /// </summary>
        public FeatureFlagsEnabledRequest(string featureName) : this()
        {
            FeatureFlagName = featureName;
        }

        /// <summary>
        /// An explicit namespace overrides the configured one, even when it is null.
        /// </summary>
        public FeatureFlagsEnabledRequest(string featureName, string featureNamespace, bool? defaultResult = null) : this(featureName)
        {
            Namespace = featureNamespace;
            DefaultResult = defaultResult;
        }
    }
}
