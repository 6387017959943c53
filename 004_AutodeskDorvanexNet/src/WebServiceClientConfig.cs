using System;
using System.Net.Cache;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Http;
using Autodesk.Dorvanex.Net.Configuration;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    ///     How a client reaches its service and sends to it.
    /// </summary>
    public interface IWebServiceClientConfig
    {
        string ServiceName { get; }

        RetryOptions RetryOptions { get; }

        RequestCacheLevel ClientCachingLevel { get; }

        TimeSpan? ReadWriteTimeout { get; }

        TimeSpan? Timeout { get; }

        /// <summary>
        ///     Whether each HTTP call is logged with its metrics.
        /// </summary>
        bool RecordDiagnostics { get; }

        int ConnectionLimit { get; }

        /// <summary>
        ///     Milliseconds an idle connection is kept.
        /// </summary>
        int MaxIdleTime { get; }

        bool UseNagleAlgorithm { get; }

        /// <summary>
        ///     The configured endpoint, or null when there is none.
        /// </summary>
        Uri GetEndpoint();
    }

    /// <summary>
    ///     The configuration of the service of the given name: its endpoint from the endpoint settings,
    ///     its retries from the httpSettings section.
    /// </summary>
    public class WebServiceClientConfig : IWebServiceClientConfig
    {
        private readonly EndpointElement _endpoint;

        public WebServiceClientConfig(string name)
        {
            Guard.IsNullOrWhiteSpace(name, "name");
            ServiceName = name;
            _endpoint = Settings.EndpointSettings.Endpoints.GetEndpoint(name);
            RetryOptions = NetSettings.RetryOptions;
            ClientCachingLevel = RequestCacheLevel.BypassCache;
            RecordDiagnostics = true;
            ConnectionLimit = 10;
            MaxIdleTime = 100000;
        }

        public string ServiceName { get; set; }

        public RetryOptions RetryOptions { get; set; }

        public RequestCacheLevel ClientCachingLevel { get; set; }

        public TimeSpan? ReadWriteTimeout { get; set; }

        public TimeSpan? Timeout { get; set; }

        public bool RecordDiagnostics { get; set; }

        public int ConnectionLimit { get; set; }

        public int MaxIdleTime { get; set; }

        public bool UseNagleAlgorithm { get; set; }

        public Uri GetEndpoint()
        {
            if (_endpoint == null)
            {
                return null;
            }

            return new UriStringBuilder(_endpoint.Scheme, _endpoint.Host, _endpoint.Port, _endpoint.Path).ToUri();
        }
    }
}
