/*
 * Holds header names as compile-time constants so code reads and writes headers without repeating
 * literals. It covers general HTTP headers, cross-origin request and response headers,
 * data-service version headers and lower-case x-ads- custom headers.
 */
namespace Autodesk.Dorvanex.Http
{
    public static class HeaderNames
    {
        public const string Accept = "Accept";
        public const string AccessControlAllowHeaders = "Access-Control-Allow-Headers";
        public const string AccessControlAllowMethods = "Access-Control-Allow-Methods";
        public const string AccessControlAllowOrigin = "Access-Control-Allow-Origin";
        public const string AccessControlMaxAge = "Access-Control-Max-Age";
        public const string AccessControlRequestHeaders = "Access-Control-Request-Headers";
        public const string AccessControlRequestMethod = "Access-Control-Request-Method";
        public const string ContentType = "Content-Type";
        public const string MaxDataServiceVersion = "MaxDataServiceVersion";
        public const string MinDataServiceVersion = "MinDataServiceVersion";
        public const string Origin = "Origin";
        public const string Server = "Server";
        /// <summary>
        /// The x-ads- constants are all lower-case, and FormatAsAdsHeader builds names of the same
        /// form at run time.
        /// </summary>
        public const string XAdsCreatedTime = "x-ads-createdtime";
        public const string XAdsFileSize = "x-ads-filesize";
        public const string XAdsMimeType = "x-ads-mimetype";
        public const string XAdsModelIds = "x-ads-modelids";
        public const string XAdsModifiedTime = "x-ads-modifiedtime";
        public const string XAdsName = "x-ads-name";
        public const string XAdsResourceId = "x-ads-resourceid";
        public const string XAdsRequestId = "x-ads-requestid";
        public const string XPoweredBy = "X-Powered-By";

        /// <summary>
        /// Prefixes the name without checking it or changing its case: "filesize" gives
        /// "x-ads-filesize", matching XAdsFileSize, while "FileSize" gives "x-ads-FileSize".
        /// </summary>
        public static string FormatAsAdsHeader(string headerName)
        {
            return string.Format("x-ads-{0}", headerName);
        }
    }
}
