/*
 * Builds and caches one gateway client of type T per region. For each new region it creates a
 * separate service collection. The host comes from the cloud-config endpoint for that region, and
 * authorization uses AutodeskNetOAuth2Signer. A header-stamping handler is put at the front of the
 * pipeline, and the options type Y is configured with three retries. The subclass then registers
 * its concrete client, the three-legged OAuth2 client is wired to the custom signer, and T is
 * resolved from the built provider.
 */
using System;
using System.Collections.Generic;
using Autodesk.Extensions;
using Autodesk.Gateway.Client;
using Autodesk.Gateway.Client.Shared;
using Autodesk.Http;
using Autodesk.Http.Pipeline;
using Microsoft.Extensions.DependencyInjection;

namespace Autodesk.C4R.PAC.Core.GatewayClient
{
    public abstract class GatewayClientProvider<T, Y> : IGatewayClientProvider<T> 
        where T : class 
        where Y : ThreeLeggedOptions, new()
    {
        private readonly ICloudConfigClient _cloudConfigClient;
        private readonly IPacAuth _pacAuth;
        private readonly Func<IServiceCollection> _serviceCollectionFactory;
        protected abstract void AddClientToServiceCollection(IServiceCollection sc);
        
        private readonly Dictionary<string, T> _clients = new Dictionary<string, T>();
        
        protected GatewayClientProvider(ICloudConfigClient configClient, IPacAuth pacAuth, 
                Func<IServiceCollection> serviceCollectionFactory)
        {
            Check.IsNotNull(configClient, nameof(configClient));
            _cloudConfigClient = configClient;
            _pacAuth = pacAuth;
            _serviceCollectionFactory = serviceCollectionFactory;
        }
        /// <summary>
        /// Later calls for a region return the same cached instance. A null region makes the
        /// Dictionary lookup throw ArgumentNullException.
        /// </summary>
        public T GetClient(string region)
        {
            if (!_clients.ContainsKey(region))
            {
                _clients[region] = CreateClient(region);
            }

            return _clients[region];
        }

        private T CreateClient(string region)
        {
            var sc = _serviceCollectionFactory();
            var restClientOptions = GetClientOptions(region);
            // One session key per client, so every request made by that region's client carries
            // the same session header.
            var sessionKey = Guid.NewGuid();
            AddClient(sc, restClientOptions, sessionKey);
            // GetService returns null if the subclass did not register T.
            return sc.BuildServiceProvider().GetService<T>();
        }

        private RestClientOptions GetClientOptions(string region)
        {
            var hostUri = GetHostUri(region);
            var restClientOptions = new RestClientOptions
            {
                Host = hostUri,
                Authorization = new AuthorizationOptions
                {
                    SignerType = RequestSignerType.CustomSigner,
                    CustomSigner = new AutodeskNetOAuth2Signer(_pacAuth)
                }
            };
            return restClientOptions;
        }

        private UriFragment GetHostUri(string region)
        {
            var endpointElement = _cloudConfigClient.GetGatewayServiceEndpoint(region);
            return new UriFragment
            {
                Host = endpointElement.Host,
                Port = endpointElement.Port,
                Path = endpointElement.Path,
                Scheme = endpointElement.Scheme
            };
        }

        private void ConfigurePipelineModifiers(IServiceCollection sc, RestClientOptions restClientOptions, Guid sessionKey)
        {
            (restClientOptions.PipelineModifiers ??= new List<Action<IRestClientPipeline, IServiceProvider>>()).Add((pipe, _) =>
            {
                // Added first so the gateway headers are set before the other handlers run.
                // typeof(T).Name, for example INotificationClient, becomes part of the
                // consumer-source header.
                pipe.AddHandlerFirst(new GatewayRequestHeadersHandler(_pacAuth, typeof(T).Name, sessionKey));
            });
            
            sc.Configure<Y>(options =>
                {
                    options.RestClientOptions = restClientOptions;
                    // The circuit breaker is switched off; failures rely only on the three
                    // retries, with RetryAfter enabled.
                    options.CircuitBreaker = null;
                    options.Retries = 3;
                    options.RetryAfter = true;
                }
            );
        }
        
        /// <summary>
        /// Options are configured before the client is registered, and the signer selector reads
        /// the CustomSigner that GetClientOptions placed in the options.
        /// </summary>
        private void AddClient(IServiceCollection sc, RestClientOptions options, Guid sessionKey)
        {
            ConfigurePipelineModifiers(sc, options, sessionKey);
            
            AddClientToServiceCollection(sc);

            sc.ConfigureOAuth2ThreeLeggedClient<T, Y>(
                threeLeggedOptions => threeLeggedOptions.RestClientOptions.Authorization.CustomSigner);
        }
    }
}
