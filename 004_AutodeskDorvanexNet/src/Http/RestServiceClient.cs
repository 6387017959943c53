/*
 * Sends REST requests through a shared HttpClient and can answer them from an object cache instead
 * of the network. A call marshals the request into metadata, builds a cache key from it and looks
 * for a stored response. On a miss it signs and sends the request with retries, then stores
 * successful responses. The response marshaller's result is stamped with the request, its status
 * and a per-call request id. Initialize must run before any InvokeAsync, because it creates the
 * client and applies ServicePoint settings once per instance.
 */
namespace Autodesk.Dorvanex.Net.Http
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Cache;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides access to a AST webservice API.
    /// </summary>
    public abstract class RestServiceClient : WebServiceClient
    {
        /// <summary>
        /// Product tokens for the User-Agent header, keyed by the formatted application name with
        /// invariant-culture ordering. Adding the same name twice replaces the earlier version, and
        /// tokens are emitted in key order rather than in insertion order.
        /// </summary>
        private readonly SortedList<string, ProductInfoHeaderValue> _productInfo =
            new SortedList<string, ProductInfoHeaderValue>(StringComparer.InvariantCulture);

        /// <summary>
        /// Set after the first CreateHttpClient call, so ServicePoint settings are applied once per
        /// instance even if a subclass creates more clients.
        /// </summary>
        private bool _servicePointConfigured;
        private readonly object ServicePointLock = new object();

        private HttpClient _httpClient;
        private RestServiceRequestKeyGenerator _keyGenerator = new RestServiceRequestKeyGenerator();

        protected RestServiceClient(IWebServiceClientConfig config, IWebServiceCredentials credentials)
            : base(config, credentials)
        {
        }

        protected RestServiceClient(IWebServiceClientConfig config)
            : base(config)
        {
        }

        /// <summary>Adds a product information to User-Agent header.</summary>
        /// <param name="app">Application name.</param>
        /// <param name="version">Application version.</param>
        public void AddUserAgent(string app, string version)
        {
            // Each argument is checked before any formatting, so an empty or whitespace name or
            // version never reaches the header list.
            Guard.IsNullOrWhiteSpace(app, nameof(app));
            Guard.IsNullOrWhiteSpace(version, nameof(version));

            app = HeaderNames.FormatProductInformation(app);
            version = HeaderNames.FormatProductInformation(version);
            // The key is the formatted name, so two raw names that format to the same text share
            // one entry and the later version wins.
            _productInfo[app] = new ProductInfoHeaderValue(app, version);
        }

        /// <summary>Array for user agent.</summary>
        /// <param name="app">Name of the application.</param>
        /// <param name="version">Version of the application.</param>
        [Obsolete("Please use AddUserAgent.  AddUserAgent can be called once at startup for RestServiceClient singletons.", true)]
        public static void AddProductInformation(string app, string version)
        {
        }

        /// <remarks>Sets up HTTP client, sets ConnectionLimit on the ServicePointManager</remarks>
        protected override void Initialize()
        {
            base.Initialize();
            // Runs after base.Initialize, since CreateHttpClient reads Configuration for timeouts,
            // caching level and ServicePoint limits.
            _httpClient = CreateHttpClient();
        }

        /// <summary>Invokes the specified request asynchronously using the specified.</summary>
        /// <typeparam name="TResponse">Type of the response.</typeparam>
        /// <param name="request">The request.</param>
        /// <param name="requestMarshaller">The request marshaller.</param>
        /// <param name="responseMarshaller">The response marshaller.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The response for the async service request.</returns>
        protected async Task<TResponse> InvokeAsync<TRequest, TResponse>(
            TRequest request,
            IMarshaller<TRequest, IRequestMetadata> requestMarshaller,
            IMarshaller<HttpResponseMessage, TResponse> responseMarshaller,
            CancellationToken cancellationToken = default(CancellationToken))
            where TRequest : RestServiceRequest
            where TResponse : RestServiceResponse
        {
            // Uses DefaultSigner, so callers that need a different signing scheme must call the
            // overload that takes a signer.
            return await InvokeAsync<TRequest, TResponse>(
                request,
                requestMarshaller,
                responseMarshaller,
                DefaultSigner,
                cancellationToken).ConfigureAwait(false);
        }

        protected async Task<TResponse> InvokeAsync<TRequest, TResponse>(
            TRequest request,
            IMarshaller<TRequest, IRequestMetadata> requestMarshaller,
            IMarshaller<HttpResponseMessage, TResponse> responseMarshaller,
            IWebServiceRequestSigner signer,
            CancellationToken cancellationToken = default(CancellationToken))
            where TRequest : RestServiceRequest
            where TResponse : RestServiceResponse
        {
            // A new id is made on every call, including cache hits. It goes both to the outgoing
            // request marshaller and onto the returned response's metadata.
            var requestId = Guid.NewGuid().ToString();
            ResetLogItem();
            Guard.IsNull(request, nameof(request));
            Guard.IsNull(requestMarshaller, nameof(requestMarshaller));
            Guard.IsNull(responseMarshaller, nameof(responseMarshaller));
            Guard.IsNull(signer, nameof(signer));

            OnRaiseBeforeRequestEvent(request);
            // The request is marshalled here once so that the cache key can be computed before
            // anything is sent.
            IRequestMetadata requestData = await MarshalRequestDataAsync(requestMarshaller, request).ConfigureAwait(false);

            // Null means a cache miss or disabled caching, and the network path below is taken.
            HttpResponseMessage httpResponse = await GetCachedResponseAsync(request, requestData).ConfigureAwait(false);
            TResponse response = default(TResponse);

            try
            {
                if (httpResponse == null)
                {
                    var httpRequestMarshaller = new HttpRequestMarshaller(requestId);
                    // The message is built by a factory rather than once. Each invocation
                    // re-marshals, re-signs and re-stamps headers, because an HttpRequestMessage
                    // cannot be sent twice and signatures may depend on fresh metadata.
                    Func<Task<HttpRequestMessage>> httpRequestMessageFactory = async () =>
                    {
                        // This assigns the captured outer variable, so SetCachedResponseAsync
                        // later builds its key from the metadata of the last built message.
                        requestData = await MarshalRequestDataAsync(requestMarshaller, request).ConfigureAwait(false);

                        await signer.SignAsync(
                            requestData,
                            Configuration,
                            Credentials.GetFixedCredentials());

                        HttpRequestMessage httpRequest = await httpRequestMarshaller.MarshalAsync(requestData).ConfigureAwait(false);
                        httpRequest.SetLogItem(LogItem);
                        SetUserAgentHeader(httpRequest);
                        return httpRequest;
                    };

                    // ResponseHeadersRead returns as soon as headers arrive, leaving the body
                    // unread. That is why disposal in finally depends on whether the response was
                    // buffered.
                    httpResponse = await _httpClient.SendWithRetryAsync(
                        httpRequestMessageFactory,
                        HttpCompletionOption.ResponseHeadersRead,
                        Configuration.RetryOptions,
                        cancellationToken).ConfigureAwait(false);

                    // When the response is cached, its content has already been read into a byte
                    // array, so the marshalled result is marked buffered.
                    bool bufferResponse = await SetCachedResponseAsync(request, requestData, httpResponse);
                    response = await MarshalResponseAsync(responseMarshaller, httpResponse, request, requestId).ConfigureAwait(false);

                    if (bufferResponse)
                    {
                        response.IsBuffered = true;
                    }
                }
                else
                {
                    response =
                        await MarshalResponseAsync(responseMarshaller, httpResponse, request, requestId).ConfigureAwait(false);
                    // A response rebuilt from cached bytes is always in memory, so it is buffered
                    // and its message is disposed in finally.
                    response.IsBuffered = true;
                }

                // This runs inside the try, so if a handler throws, a buffered response message is
                // still disposed.
                OnRaiseAfterResponseEvent(response);
            }
            finally
            {
                // Buffered responses, and calls that produced no response, release the
                // HttpResponseMessage here. An unbuffered response keeps it open, so the response
                // marshaller's result may still hold the live content stream and ownership passes
                // to the caller.
                if (httpResponse != null && (response == null || response.IsBuffered))
                {
                    httpResponse.Dispose();
                }
            }

            return response;
        }

        /// <summary>
        /// Returns null unless caching is on, the request opts in and a non-empty byte array is
        /// stored under the key.
        /// </summary>
        private async Task<HttpResponseMessage> GetCachedResponseAsync<TRequest>(TRequest request, IRequestMetadata requestData)
            where TRequest : RestServiceRequest
        {
            HttpResponseMessage httpResponse = null;

            if (IsCacheEnabled() && request.UseCachedResponse)
            {
                string cacheKey = GenerateKey(requestData);
                byte[] cachedResponseBytes = CacheGet<byte[]>(cacheKey);

                if (cachedResponseBytes != null && cachedResponseBytes.Length > 0)
                {
                    var memoryStream = new MemoryStream(cachedResponseBytes);
                    var cachedHttpResponse = new HttpResponseMessage { Content = new StreamContent(memoryStream) };
                    // ReadAsHttpResponseMessageAsync parses the stored bytes as a raw HTTP
                    // response. This media type marks the content as such a message.
                    cachedHttpResponse.Content.Headers.Add("Content-Type", "application/http;msgtype=response");
                    httpResponse = await cachedHttpResponse.Content.ReadAsHttpResponseMessageAsync().ConfigureAwait(false);
                }
            }

            return httpResponse;
        }

        private async Task<bool> SetCachedResponseAsync<TRequest>(TRequest request, IRequestMetadata requestData, HttpResponseMessage httpResponse)
            where TRequest : RestServiceRequest
        {
            // Only responses with a success status code are cached, so error responses always go
            // back to the server on the next call.
            if (IsCacheEnabled() && request.CacheResponse && httpResponse.IsSuccessStatusCode)
            {
                string cacheKey = GenerateKey(requestData);
                // Serializing reads the whole response, status line and headers included, into
                // memory. This is the form GetCachedResponseAsync parses back.
                byte[] cachedResponse = await httpResponse.SerializeToByteArrayAsync().ConfigureAwait(false);
                CacheSet(cacheKey, cachedResponse, request.CachedResponseExpiration);
                return true;
            }

            return false;
        }

        private async Task<IRequestMetadata> MarshalRequestDataAsync<TRequest>(IMarshaller<TRequest, IRequestMetadata> requestMarshaller, TRequest request)
            where TRequest : RestServiceRequest
        {
            var requestData = await requestMarshaller.MarshalAsync(request).ConfigureAwait(false);
            // The marshaller must set an HTTP method. The endpoint is optional and falls back to
            // GetEndpoint, which prefers the configured endpoint over GetDefaultEndpoint.
            Guard.IsNull(requestData.Method, "HttpMethod");
            requestData.Endpoint = requestData.Endpoint ?? GetEndpoint();
            Guard.IsNull(requestData.Endpoint, "uri");
            return requestData;
        }

        private async Task<TResponse> MarshalResponseAsync<TRequest, TResponse>(
            IMarshaller<HttpResponseMessage, TResponse> responseMarshaller, HttpResponseMessage httpResponse, TRequest request, string requestId)
            where TRequest : RestServiceRequest where TResponse : RestServiceResponse
        {
            var response = await responseMarshaller.MarshalAsync(httpResponse).ConfigureAwait(false);
            // These fields are set here after the marshaller runs, so they reflect the actual HTTP
            // response and call even if the marshaller filled them in.
            response.Request = request;
            response.StatusCode = httpResponse.StatusCode;
            response.ReasonPhrase = httpResponse.ReasonPhrase;
            response.Metadata.RequestId = requestId;
            return response;
        }

        private void SetUserAgentHeader(HttpRequestMessage httpRequest)
        {
            // The header is rebuilt from _productInfo for every request, so tokens added through
            // AddUserAgent after startup still appear on later calls.
            foreach (KeyValuePair<string, ProductInfoHeaderValue> productInfo in _productInfo)
            {
                httpRequest.Headers.UserAgent.Add(productInfo.Value);
            }
        }

        /// <summary>
        /// Creates the HTTP client.
        /// </summary>
        protected virtual HttpClient CreateHttpClient()
        {
            var httpMsgHandler = new WebRequestHandler
            {
                CachePolicy = new RequestCachePolicy(Configuration.ClientCachingLevel)
            };

            if (Configuration.ReadWriteTimeout != null)
            {
                // The TimeSpan is converted to whole milliseconds for the handler; for example, 30
                // seconds becomes 30000.
                httpMsgHandler.ReadWriteTimeout = (int)Configuration.ReadWriteTimeout.Value.TotalMilliseconds;
            }

            if (!_servicePointConfigured)
            {
                // ServicePointManager settings are process-wide for a given endpoint and proxy, so
                // other clients targeting the same host see these limits too.
                lock (ServicePointLock)
                {
                    ConfigureServicePoint(httpMsgHandler.Proxy);
                    _servicePointConfigured = true;
                }
            }

            HttpClient httpClient = CreateHttpClient(httpMsgHandler);
            return httpClient;
        }

        /// <summary>
        /// Generates cache key for the request.
        /// </summary>
        /// <remarks>Virtual method</remarks>
        protected virtual string GenerateKey(IRequestMetadata requestData)
        {
            // The key is built from the marshalled request metadata, not from the request object,
            // so two requests that marshal the same way share a cache entry.
            return _keyGenerator.GenerateKey(requestData);
        }

        protected virtual T CacheGet<T>(string key) where T : class
        {
            if (IsCacheEnabled())
            {
                // When no cache is configured this returns null, and callers treat that the same
                // as a miss.
                return ObjectCache.Get<T>(key);
            }

            return null;
        }

        protected bool IsCacheEnabled() => ObjectCache != null;

        protected void CacheSet(string key, object value, TimeSpan itemExpiration)
        {
            if (IsCacheEnabled())
            {
                // Setting a value without a cache is a silent no-op, and the matching CacheGet
                // then returns null.
                ObjectCache.Set(key, value, itemExpiration);
            }
        }

        protected Uri GetEndpoint()
        {
            Uri endpoint = Configuration.GetEndpoint() ?? GetDefaultEndpoint();
            return endpoint;
        }

        private HttpClient CreateHttpClient(WebRequestHandler httpMsgHandler)
        {
            HttpClient httpClient;
            if (Configuration.RecordDiagnostics)
            {
                // When diagnostics recording is on, the diagnostic handler is chained with the web
                // request handler, tagged with the configured service name.
                httpClient = HttpClientFactory.Create(httpMsgHandler, new HttpDiagnosticHandler(Configuration.ServiceName));
            }
            else
            {
                httpClient = HttpClientFactory.Create(httpMsgHandler);
            }

            if (Configuration.Timeout != null)
            {
                httpClient.Timeout = Configuration.Timeout.Value;
            }

            // Turning off Expect: 100-continue sends request bodies right away, without waiting
            // for an interim server reply.
            httpClient.DefaultRequestHeaders.ExpectContinue = false;
            httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));

            // This registers the concrete subclass's assembly name and version through
            // AddUserAgent. Per-request SetUserAgentHeader then copies that token onto each
            // message.
            SetUserAgentHeader(httpClient);
            return httpClient;
        }

        private void ConfigureServicePoint(IWebProxy proxy)
        {
            // The ServicePoint is looked up by the resolved endpoint and the handler's proxy. A
            // null result leaves the settings untouched.
            ServicePoint servicePoint = ServicePointManager.FindServicePoint(GetEndpoint(), proxy);
            if (servicePoint != null)
            {
                servicePoint.ConnectionLimit = Configuration.ConnectionLimit;
                servicePoint.MaxIdleTime = Configuration.MaxIdleTime;
                servicePoint.UseNagleAlgorithm = Configuration.UseNagleAlgorithm;
            }
        }

        private void SetUserAgentHeader(HttpClient client)
        {
            Type clientType = GetType();
            AssemblyName assemblyInfo = clientType.Assembly.GetName();
            // GetType gives the runtime subclass, so the token names the assembly that defines the
            // concrete client rather than this library's.
            AddUserAgent(assemblyInfo.Name, assemblyInfo.Version.ToString());
        }

        /// <summary>
        /// Used only when the configuration supplies no endpoint. Subclasses must return a non-null
        /// Uri, or request marshalling fails the endpoint guard.
        /// </summary>
        protected abstract Uri GetDefaultEndpoint();
    }
}
