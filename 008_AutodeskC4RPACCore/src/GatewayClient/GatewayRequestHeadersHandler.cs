/*
 * Pipeline handler that stamps gateway headers on each outgoing request before it is sent. It sets
 * correlation and request ids, the caller's id token, a tenant string built from the entry
 * assembly version, a consumer source naming the client type, and the session key fixed for the
 * owning client.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Http.Pipeline;

namespace Autodesk.C4R.PAC.Core.GatewayClient
{
    public class GatewayRequestHeadersHandler : RestClientPipelineDelegatingHandler
    {
        private readonly string _clientName;
        private readonly IPacAuth _pacAuth;
        private readonly Guid _sessionKey;
        private const string XAdsIdToken = "x-ads-id-token";

        public GatewayRequestHeadersHandler(IPacAuth pacAuth, string clientName, Guid sessionKey)
        {
            _pacAuth = pacAuth;
            _clientName = clientName;
            _sessionKey = sessionKey;
        }

        public override Task PreInvokeAsync(IRestClientContext context, CancellationToken cancellationToken)
        {
            Check.IsNotNull(context, nameof(context));

            // The correlation id is added only when absent, so a caller-supplied id survives.
            if (!context.RequestContext.Request.Headers.ContainsKey(HeaderNames.XAdsCorrelationId))
            {
                context.RequestContext.Request.Headers.Add(HeaderNames.XAdsCorrelationId,
                    Guid.NewGuid().ToString());
            }

            // The request id is regenerated on every invocation, including retries that pass
            // through this handler.
            context.RequestContext.Request.Headers[HeaderNames.XAdsRequestId] =
                Guid.NewGuid().ToString();

            // The id token is fetched from IPacAuth per request, so a refreshed token is picked up
            // without rebuilding the client.
            context.RequestContext.Request.Headers[XAdsIdToken] = _pacAuth.GetIdToken();
            
            // If the entry assembly or its version is unavailable, the tenant header becomes just
            // "PAC-".
            var appVersion = Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString() ?? string.Empty;
            context.RequestContext.Request.Headers[HeaderNames.XAdsContextTenant] =
                "PAC-" + appVersion;

            context.RequestContext.Request.Headers[HeaderNames.XAdsConsumerSource] =
                "PAC, " + _clientName;

            context.RequestContext.Request.Headers[HeaderNames.XAdsContextSession] = _sessionKey.ToString();
            return Task.CompletedTask;
        }
    }
}
