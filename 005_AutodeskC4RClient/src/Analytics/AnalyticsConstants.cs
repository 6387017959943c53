namespace Autodesk.C4R.Client.Analytics
{
    /// <summary>
    /// Analytics constants
    /// </summary>
    public static class AnalyticsConstants
    {
        /// <summary>
        /// Analytics client name
        /// </summary>
        public const string AnalyticsClient = "AnalyticsClient";

        /// <summary>
        /// Analytics client config name
        /// </summary>
        public const string AnalyticsClientConfig = "AnalyticsClientConfig";

        /// <summary>
        /// Analytics credentials
        /// </summary>
        public const string AnalyticsCredentials = "AnalyticsCredentials";

        /// <summary>
        /// Analytics signer
        /// </summary>
        public const string AnalyticsSigner = "AnalyticsSigner";

        /// <summary>
        /// Analytics root path
        /// </summary>
        public const string AnalyticsRootPath = "analytics";
    }
}
