// Stand-in for the vendor's gateway clients (not served): only the types and members the cache service core (008)
// calls. Registering a client builds it from its three-legged options. A call runs the handlers the options' pipeline
// modifiers add, signs with the options' signer and GETs its route (this stand-in's own) from the options' host, the
// gateway (stubs/GatewayServer), reading the JSON answer into the response.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Gateway.Client.Entities;
using Autodesk.Gateway.Client.Forge;
using Autodesk.Gateway.Client.Notification;
using Autodesk.Gateway.Client.Notification.Requests;
using Autodesk.Gateway.Client.Shared;
using Autodesk.Http;
using Autodesk.Http.Pipeline;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Autodesk.Gateway.Client.Shared
{
    public class ThreeLeggedOptions
    {
        public RestClientOptions RestClientOptions { get; set; }
        public object CircuitBreaker { get; set; }
        public int Retries { get; set; }
        public bool RetryAfter { get; set; }
    }

    public abstract class GatewayRequest
    {
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    ///     Builds a client from its options and signer.
    /// </summary>
    public interface IClientFactory<out TClient>
    {
        TClient Create(ThreeLeggedOptions options, IRestRequestSigner signer);
    }
}

namespace Autodesk.Gateway.Client
{
    public static class GatewayServiceCollectionExtensions
    {
        public static IServiceCollection AddOAuth2ClientFactory<TClient, TFactory>(this IServiceCollection sc)
            where TClient : class where TFactory : class, IClientFactory<TClient>
        {
            return sc.AddSingleton<IClientFactory<TClient>, TFactory>();
        }

        public static IServiceCollection AddOAuth2Notification(this IServiceCollection sc) =>
            sc.AddOAuth2ClientFactory<INotificationClient, NotificationClientFactory>();

        /// <summary>
        ///     Registers the client, built by its factory from the options of type <typeparamref name="Y"/> and the
        ///     signer chosen from them.
        /// </summary>
        public static IServiceCollection ConfigureOAuth2ThreeLeggedClient<T, Y>(this IServiceCollection sc, Func<Y, IRestRequestSigner> signer)
            where T : class where Y : ThreeLeggedOptions, new()
        {
            return sc.AddSingleton(sp =>
            {
                var options = sp.GetRequiredService<IOptions<Y>>().Value;
                return sp.GetRequiredService<IClientFactory<T>>().Create(options, signer(options));
            });
        }
    }

    /// <summary>
    ///     A client of the gateway: each call goes through the pipeline's handlers and the signer.
    /// </summary>
    public abstract class GatewayClientBase
    {
        private static readonly HttpClient Client = new HttpClient();

        protected GatewayClientBase(ThreeLeggedOptions options, IRestRequestSigner signer)
        {
            Options = options;
            Signer = signer;
        }

        public ThreeLeggedOptions Options { get; }
        public IRestRequestSigner Signer { get; }

        /// <summary>
        ///     GETs the route (path and query) with the request's headers, those the handlers add and the signature.
        /// </summary>
        protected async Task<T> GetAsync<T>(GatewayRequest request, string route) where T : GatewayResponse, new()
        {
            var context = new ClientContext();
            foreach (var header in request.Headers) context.RequestContext.Request.Headers[header.Key] = header.Value;
            var pipeline = new Pipeline();
            Options.RestClientOptions.PipelineModifiers?.ForEach(modify => modify(pipeline, null));
            foreach (var handler in pipeline.Handlers) await handler.PreInvokeAsync(context, CancellationToken.None).ConfigureAwait(false);
            var host = Options.RestClientOptions.Host;
            using (var message = new HttpRequestMessage(HttpMethod.Get, $"{host.Scheme}://{host.Host}:{host.Port}{host.Path?.TrimEnd('/')}{route}"))
            {
                foreach (var header in context.RequestContext.Request.Headers) message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                var signature = await Signer.SignAsHeader(context, CancellationToken.None).ConfigureAwait(false);
                if (signature.HasValue) message.Headers.Authorization = signature.Value;
                using (var response = await Client.SendAsync(message).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var result = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<T>(body) : new T();
                    result.StatusCode = response.StatusCode;
                    return result;
                }
            }
        }

        private class ClientContext : IRestClientContext
        {
            public RestRequestContext RequestContext { get; } = new RestRequestContext();
        }

        private class Pipeline : IRestClientPipeline
        {
            public List<RestClientPipelineDelegatingHandler> Handlers { get; } = new List<RestClientPipelineDelegatingHandler>();
            public void AddHandlerFirst(RestClientPipelineDelegatingHandler handler) => Handlers.Insert(0, handler);
        }
    }

    public abstract class GatewayResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode < 300;
    }
}

namespace Autodesk.Gateway.Client.Entities
{
    public class Urn
    {
        private readonly string _value;
        private Urn(string value) { _value = value; }
        public static Urn FromString(string value) => new Urn(value);
        public override string ToString() => _value;
    }
}

namespace Autodesk.Gateway.Client.Forge
{
    public class GetVersionItemRequest : GatewayRequest
    {
        public string ProjectId { get; set; }
        public Urn VersionId { get; set; }
    }

    public class ItemTip
    {
        public string Id { get; set; }
    }

    public class Item
    {
        public ItemTip Tip { get; set; }
    }

    public class GetItemResponse : GatewayResponse
    {
        public Item Item { get; set; }
    }

    public interface IForgeDmClient
    {
        Task<GetItemResponse> GetVersionItemAsync(GetVersionItemRequest request);
    }

    public class ForgeDmThreeLeggedOptions : ThreeLeggedOptions
    {
    }

    public class ForgeDmClientFactory : IClientFactory<IForgeDmClient>
    {
        public IForgeDmClient Create(ThreeLeggedOptions options, IRestRequestSigner signer) => new ForgeDmClient(options, signer);

        private class ForgeDmClient : GatewayClientBase, IForgeDmClient
        {
            public ForgeDmClient(ThreeLeggedOptions options, IRestRequestSigner signer) : base(options, signer) { }
            public Task<GetItemResponse> GetVersionItemAsync(GetVersionItemRequest request) =>
                GetAsync<GetItemResponse>(request, $"/data/v1/projects/{Uri.EscapeDataString(request.ProjectId)}/versions/{Uri.EscapeDataString(request.VersionId.ToString())}/item");
        }
    }
}

namespace Autodesk.Gateway.Client.Notification.Requests
{
    public class GetChannelConfigurationRequest : GatewayRequest
    {
    }

    public class GetChannelRequestV2 : GatewayRequest
    {
        public GetChannelRequestV2(Guid projectId, Guid modelId)
        {
            ProjectId = projectId;
            ModelId = modelId;
        }
        public Guid ProjectId { get; }
        public Guid ModelId { get; }
        public bool SkipChannelCreation { get; set; }
        public string VersionUrn { get; set; }
    }
}

namespace Autodesk.Gateway.Client.Notification
{
    public class GetChannelConfigurationResponse : GatewayResponse
    {
        public string SubscribeKey { get; set; }
        public string CipherKey { get; set; }
        public int PresenceTimeout { get; set; }
        public int HeartbeatInterval { get; set; }
    }

    public class GetChannelResponse : GatewayResponse
    {
        public string ChannelId { get; set; }
    }

    public interface INotificationClient
    {
        Task<GetChannelConfigurationResponse> GetChannelConfigurationAsync(GetChannelConfigurationRequest request);
        Task<GetChannelResponse> GetChannelV2Async(GetChannelRequestV2 request);
    }

    public class NotificationThreeLeggedOptions : ThreeLeggedOptions
    {
    }

    public class NotificationClientFactory : IClientFactory<INotificationClient>
    {
        public INotificationClient Create(ThreeLeggedOptions options, IRestRequestSigner signer) => new NotificationClient(options, signer);

        private class NotificationClient : GatewayClientBase, INotificationClient
        {
            public NotificationClient(ThreeLeggedOptions options, IRestRequestSigner signer) : base(options, signer) { }
            public Task<GetChannelConfigurationResponse> GetChannelConfigurationAsync(GetChannelConfigurationRequest request) =>
                GetAsync<GetChannelConfigurationResponse>(request, "/notification/v1/channelconfiguration");
            public Task<GetChannelResponse> GetChannelV2Async(GetChannelRequestV2 request) =>
                GetAsync<GetChannelResponse>(request, $"/notification/v2/projects/{request.ProjectId}/models/{request.ModelId}/channel" +
                    $"?skipChannelCreation={request.SkipChannelCreation}&versionUrn={Uri.EscapeDataString(request.VersionUrn ?? string.Empty)}");
        }
    }
}
