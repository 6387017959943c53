/*
 * Holds one process-wide HttpClient, built once in the static constructor with a JSON Accept
 * header, a near-unbounded timeout and User-Agent entries for the running assemblies. Callers get
 * it through GetHttpClient, and AddProductInformation appends more User-Agent products later.
 * Because the client is shared, header changes apply to every later request from any caller.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Reflection;

namespace Autodesk.RevitServer.Versioning.Client
{
    /// <summary>
    /// HttpClient object expensive to create and has thread safe sendasync method, use one instance all over work.
    /// </summary>
    internal class HttpClientHelper
    {
        private static HttpClient _httpClient;
        public static readonly string HeaderXAdsVersion;

        static HttpClientHelper()
        {
            _httpClient = null;
            HeaderXAdsVersion = "x-ads-version";
            _httpClient = new HttpClient();
            // Int32.MaxValue milliseconds is about 24.8 days, so requests in practice wait until
            // the server or the connection ends them.
            _httpClient.Timeout = TimeSpan.FromMilliseconds(Int32.MaxValue);
            _httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            if (executingAssembly != null) {
                var assemblyName = executingAssembly.GetName();
                _httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(assemblyName.Name, assemblyName.Version.ToString()));
            }
            // GetEntryAssembly can return null in some hosts, for example when called from
            // unmanaged code, so this entry is added only when an entry assembly exists.
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null) {
                var assemblyName = entryAssembly.GetName();
                _httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(assemblyName.Name, assemblyName.Version.ToString()));
            }
        }

        public static void AddProductInformation(string name, string version) {
            Guard.IsNullOrWhiteSpace(name, "name");
            Guard.IsNullOrWhiteSpace(version, "version");
            ProductInfoHeaderValue product = new ProductInfoHeaderValue(name, version);
            // Skips a product equal to one already listed, so repeated calls with the same name
            // and version leave a single entry.
            if (!_httpClient.DefaultRequestHeaders.UserAgent.Contains(product)) {
                _httpClient.DefaultRequestHeaders.UserAgent.Add(product); 
            }
        }

        public static HttpClient GetHttpClient() {
            return (_httpClient);
        }
    }
}
