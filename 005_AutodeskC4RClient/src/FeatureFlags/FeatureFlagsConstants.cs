/*
 * Names used by the feature flags client: the root path segment of its URL, names for the client,
 * its config, credentials and signer, the namespace constant name, and the query parameter that
 * carries a default result.
 */
namespace Autodesk.C4R.Client.FeatureFlags
{
    /// <summary>
    /// Constants that are global for the FeatureFlags service.
    /// </summary>
    public static class FeatureFlagsConstants
    {
        public const string FeatureFlagsRootPath = "featureflags";
        public const string FeatureFlagsClientConfig = "FeatureFlagsClientConfig";
        public const string FeatureFlagsClient = "FeatureFlagsClient";
        public const string FeatureFlagNamespaceConstantName = "FeatureFlagNamespace";
        public const string FeatureFlagDefaultResultParameter = "defaultResult";
        public const string FeatureFlagsCredentials = "FeatureFlagsCredentials ";
        public const string FeatureFlagsSigner = "FeatureFlagsSigner ";
    }
}
