// Stand-in for the vendor's HTTP client pipeline (not served): only the types and members the cache service core
// (008) uses to configure its gateway clients.
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Http.Pipeline;

namespace Autodesk.Http
{
    public static class HeaderNames
    {
        public const string XAdsCorrelationId = "x-ads-correlation-id";
        public const string XAdsRequestId = "x-ads-request-id";
        public const string XAdsContextTenant = "x-ads-context-tenant";
        public const string XAdsConsumerSource = "x-ads-consumer-source";
        public const string XAdsContextSession = "x-ads-context-session";
    }

    public class RestRequest
    {
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public class RestRequestContext
    {
        public RestRequest Request { get; } = new RestRequest();
    }

    /// <summary>
    ///     One request on its way through a client's pipeline.
    /// </summary>
    public interface IRestClientContext
    {
        RestRequestContext RequestContext { get; }
    }

    public interface IRestRequestSigner
    {
        Task<Maybe<AuthenticationHeaderValue>> SignAsHeader(IRestClientContext context, CancellationToken cancellationToken);
        Task<Maybe<string>> SignAsPayload(IRestClientContext context, CancellationToken cancellationToken);
        Task<Maybe<T>> SignAsCustom<T>(IRestClientContext context, CancellationToken cancellationToken) where T : class;
        void InvalidateSigning(IRestClientContext context);
    }

    public enum RequestSignerType
    {
        CustomSigner
    }

    public class AuthorizationOptions
    {
        public RequestSignerType SignerType { get; set; }
        public IRestRequestSigner CustomSigner { get; set; }
    }

    public class UriFragment
    {
        public string Scheme { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
    }

    public class RestClientOptions
    {
        public UriFragment Host { get; set; }
        public AuthorizationOptions Authorization { get; set; }

        /// <summary>
        ///     Changes made to a client's pipeline when it is built; null until one is added.
        /// </summary>
        public List<Action<IRestClientPipeline, IServiceProvider>> PipelineModifiers { get; set; }
    }
}

namespace Autodesk.Http.Pipeline
{
    public abstract class RestClientPipelineDelegatingHandler
    {
        /// <summary>
        ///     Runs before the request is sent.
        /// </summary>
        public virtual Task PreInvokeAsync(IRestClientContext context, CancellationToken cancellationToken) => Task.FromResult(0);
    }

    public interface IRestClientPipeline
    {
        void AddHandlerFirst(RestClientPipelineDelegatingHandler handler);
    }
}
