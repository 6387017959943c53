using System.Net.Http.Headers;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Header helpers of the REST layer.
    /// </summary>
    public static class HeaderNames
    {
        /// <summary>
        ///     Makes a value fit for a User-Agent product token: characters not allowed in a token become '_'.
        /// </summary>
        public static string FormatProductInformation(string value)
        {
            return HttpCharacters.ReplaceInvalidTokens(value, '_');
        }

        /// <summary>
        ///     Copies the x-ads context headers of a request into the base facet of the log item.
        /// </summary>
        public static void CopyFacetHeaders(HttpRequestHeaders headers, LogItem item)
        {
            Copy(headers.GetContextIdentity(), item.SetContextIdentity);
            Copy(headers.GetContextTenant(), item.SetContextTenant);
            Copy(headers.GetContextUser(), item.SetContextUser);
            Copy(headers.GetContextSession(), item.SetContextSession);
            Copy(headers.GetContextJob(), item.SetContextJob);
            Copy(headers.GetContextCall(), item.SetContextCall);
            Copy(headers.GetConsumerSource(), item.SetConsumerSource);
        }

        private static void Copy(string value, System.Action<string> set)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                set(value);
            }
        }
    }
}
