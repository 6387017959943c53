/*
 * Sends a typed call through RestServiceClient to a LocalServer. CatalogClient wraps the id in an
 * ItemRequest, ItemRequestMarshaller turns it into a GET of items/{id}?view=full under the
 * endpoint, the OAuth signer and the BeforeRequest handler add headers, and ItemResponseMarshaller
 * copies the body into ItemResponse. The tests check what reached the server, and that a
 * successful answer is cached so a repeat is not sent. They also check that failures are retried
 * and not cached, and that a metric is counted.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net.Http;
using Unity;
using Autodesk.Dorvanex.Tests;
using Xunit;

namespace Autodesk.Dorvanex.Net.Tests
{
    public class ItemRequest : RestServiceRequest
    {
        /// <summary>
        /// The first test's second identical call never reaches the server, so these base settings
        /// are expected to let this request's response be cached.
        /// </summary>
        public ItemRequest(string id) : base(true, true, TimeSpan.FromMinutes(1)) { Id = id; }

        public string Id { get; private set; }
    }

    public class ItemResponse : RestServiceResponse
    {
        public string Body { get; set; }
    }

    public class ItemRequestMarshaller : RestServiceRequestMarshaller<ItemRequest>
    {
        public override async Task<IRequestMetadata> MarshalAsync(ItemRequest input)
        {
            // Starts from the base metadata and only adds method, path and query to it, so
            // whatever the base sets up is kept.
            var metadata = await base.MarshalAsync(input);
            metadata.Method = HttpMethod.Get;
            metadata.PathComponents.Add("items");
            // The id is added unescaped; the test expects "a 1" to arrive as a%201, so escaping
            // happens when the URI is built.
            metadata.PathComponents.Add(input.Id);
            metadata.Parameters["view"] = "full";
            return metadata;
        }
    }

    public class ItemResponseMarshaller : RestServiceResponseMarshaller<ItemResponse>
    {
        protected override async Task MarshalAsync(ItemResponse output, HttpResponseMessage input)
        {
            // The failed-call test expects Body to stay null on a 404, so this is not expected to
            // run for failed responses.
            output.Body = await input.Content.ReadAsStringAsync();
        }
    }

    public class CatalogClient : RestServiceClient
    {
        /// <summary>
        /// Static and shared by every CatalogClient, so each test sets it to its own server before
        /// creating the client.
        /// </summary>
        public static Uri Endpoint;

        /// <summary>
        /// This section name has no configured endpoint, so GetDefaultEndpoint supplies it. The
        /// name also begins the metric, as in Unconfigured.GET.sc_OK.
        /// </summary>
        public CatalogClient(IWebServiceCredentials credentials) : base(new WebServiceClientConfig("Unconfigured"), credentials)
        {
            DefaultSigner = new OAuthRequestSigner();
            // Runs before each send; its value arrives at the server as the x-ads-ctx-identity
            // header.
            BeforeRequest += (sender, e) => e.Request.Metadata.ContextIdentity = "user-7";
        }

        public Task<ItemResponse> GetItemAsync(string id)
        {
            return InvokeAsync(new ItemRequest(id), new ItemRequestMarshaller(), new ItemResponseMarshaller());
        }

        protected override Uri GetDefaultEndpoint() { return Endpoint; }
    }

    public class RestServiceClientTests
    {
        [Fact]
        public async Task ATypedCallIsSignedSentCachedAndRead()
        {
            var metrics = new RecordingMetricsLog();
            // Registered under the default metrics name in the shared container so the client's
            // counts reach this recorder. It stays registered after the test ends.
            ApplicationServices.Instance.Container.RegisterInstance<IMetricsLog>(DiagnosticServices.DefaultMetricsName, metrics);
            // Echoes the fourth URL segment. For /catalog/items/a%201 the Segments are /,
            // catalog/, items/ and a%201, so the id comes back still escaped.
            using (var server = new LocalServer((hit, i) => (200, "{\"id\":\"" + hit.Url.Segments[3] + "\"}")))
            {
                CatalogClient.Endpoint = new Uri(server.Address, "catalog/");
                var client = new CatalogClient(new BasicCredentials("key", "secret"));

                var first = await client.GetItemAsync("a 1");
                var second = await client.GetItemAsync("a 1");

                Assert.Equal(HttpStatusCode.OK, first.StatusCode);
                Assert.Equal("{\"id\":\"a%201\"}", first.Body);
                Assert.Equal(first.Body, second.Body);
                // Two calls make one hit, because the second is served from the cache.
                Assert.Single(server.Hits);
                var hit = server.Hits[0];
                Assert.Equal("/catalog/items/a%201?view=full", hit.Url.PathAndQuery);
                Assert.StartsWith("OAuth ", hit.Headers["Authorization"]);
                Assert.Contains("oauth_consumer_key=\"key\"", hit.Headers["Authorization"]);
                Assert.Equal("user-7", hit.Headers["x-ads-ctx-identity"]);
                Assert.Equal(first.Metadata.RequestId, hit.Headers["x-ads-request-id"]);
                Assert.Contains("Autodesk.Dorvanex.Net.Tests/", hit.Headers["User-Agent"]);
                Assert.Contains("count Unconfigured.GET.sc_OK", metrics.Lines);
            }
        }

        [Fact]
        public async Task AFailedCallIsRetriedAndNotCached()
        {
            // The first hit gets 503 and later ones 404. The first call retries once and stops on
            // the 404. The second call is not cached and is sent again, so there are 3 hits.
            using (var server = new LocalServer((hit, i) => i == 0 ? (503, "") : (404, "")))
            {
                CatalogClient.Endpoint = server.Address;
                var client = new CatalogClient(new NullCredentials());

                var response = await client.GetItemAsync("b");
                await client.GetItemAsync("b");

                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.False(response.IsSuccessStatusCode);
                Assert.Null(response.Body);
                Assert.Equal(3, server.Hits.Count);
                // NullCredentials leaves the retried request unsigned.
                Assert.Null(server.Hits[1].Headers["Authorization"]);
            }
        }
    }
}
