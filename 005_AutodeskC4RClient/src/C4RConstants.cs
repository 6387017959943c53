/*
 * Shared names for the gateway service and the client caching-level property.
 */
namespace Autodesk.C4R.Client
{
    public static class C4RConstants
    {
        public const string GatewayServiceName = @"Gateway";
        public const string CacheLevelPropertyName = @"ClientCachingLevel";
    }
}
