/*
 * Checks the C4R client registrations and the feature-flag and analytics clients against an
 * in-process gateway server. xUnit builds one Gateway fixture for the whole class before its first
 * test and disposes it after the last. The fixture starts the server where the Gateway endpoint
 * settings point, puts the feature-flag credentials into the process-wide
 * ApplicationServices.Instance container and registers C4RClientApplication with a tenant and a
 * consumer source. Each test gets its client from ApplicationServices.Instance, calls it and reads
 * what the server recorded in Requests or Events, which are shared by all tests of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Autodesk.C4R.Client.Analytics.Model;
using Autodesk.C4R.Client.Diagnostics;
using Autodesk.C4R.Client.FeatureFlags;
using Autodesk.C4R.Client.FeatureFlags.Model;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.Dorvanex.Net;
using GatewayServer;
using Unity;
using Xunit;

namespace Autodesk.C4R.Client.Tests
{
    /// <summary>
    ///     The clients registered as the bridge add-in registers them, against the gateway replacement at the address
    ///     the App.config's Gateway endpoint names.
    /// </summary>
    public class C4RClientTests : IClassFixture<C4RClientTests.Gateway>
    {
        public class Gateway : IDisposable
        {
            public readonly Server Server;
            /// <summary>
            /// Registered under the feature-flags credentials name; the feature-flag test expects
            /// its key, flags-key, as the oauth_consumer_key of the signed requests.
            /// </summary>
            public readonly IWebServiceCredentials Credentials = new BasicCredentials("flags-key", "flags-secret");

            public Gateway()
            {
                var endpoint = Settings.EndpointSettings.Endpoints.GetEndpoint("Gateway");
                // The URI is rebuilt from the endpoint's scheme, host, port and path, so the
                // server listens exactly where the configured clients send.
                Server = new Server(new UriStringBuilder(endpoint.Scheme, endpoint.Host, endpoint.Port, endpoint.Path).ToUri());
                ApplicationServices.Instance.Container.RegisterInstance(FeatureFlagsConstants.FeatureFlagsCredentials, Credentials);
                ApplicationServices.Instance.RegisterApplication<C4RClientApplication>(new Dictionary<string, object>
                {
                    { C4RClientApplication.ContextTenantProperty, "C4R-tests" },
                    { C4RClientApplication.ConsumerSourceProperty, "TESTS" }
                });
            }

            public void Dispose()
            {
                Server.Dispose();
            }
        }

        private readonly Server _server;
        private readonly Gateway _gateway;

        public C4RClientTests(Gateway gateway)
        {
            _gateway = gateway;
            _server = gateway.Server;
        }

        [Fact]
        public void Registration_keeps_the_callers_instances_and_needs_tenant_and_source()
        {
            var container = ApplicationServices.Instance.Container;
            // The container gives back the fixture's own credentials object, and two calls of
            // GetFeatureFlagsClient give one client; registering again with a consumer source but
            // no tenant must throw KeyNotFoundException.
            Assert.Same(_gateway.Credentials, container.Resolve<IWebServiceCredentials>(FeatureFlagsConstants.FeatureFlagsCredentials));
            Assert.Same(ApplicationServices.Instance.GetFeatureFlagsClient(), ApplicationServices.Instance.GetFeatureFlagsClient());
            Assert.Throws<KeyNotFoundException>(() => ApplicationServices.Instance.RegisterApplication<C4RClientApplication>(
                new Dictionary<string, object> { { C4RClientApplication.ConsumerSourceProperty, "TESTS" } }));
        }

        [Fact]
        public async Task Feature_flags_are_asked_with_the_service_headers_and_signed()
        {
            _server.SetFlag("alpha", true, "tests");
            _server.SetFlag("beta", false, "tests");
            _server.SetFlag("alpha", false, "other");
            var client = ApplicationServices.Instance.GetFeatureFlagsClient();

            // Flags are kept per namespace: alpha is true in tests but false in other, and a
            // request without a namespace is answered from tests. The test expects gamma, set
            // nowhere, to be true only because its request's third argument asks for that default.
            Assert.True((await client.IsEnabledAsync(new FeatureFlagsEnabledRequest("alpha"))).IsEnabled);
            Assert.False((await client.IsEnabledAsync(new FeatureFlagsEnabledRequest(" beta "))).IsEnabled);
            Assert.False((await client.IsEnabledAsync(new FeatureFlagsEnabledRequest("alpha", "other"))).IsEnabled);
            Assert.True((await client.IsEnabledAsync(new FeatureFlagsEnabledRequest("gamma", "tests", true))).IsEnabled);
            // An unknown flag without a default comes back as 404 with IsEnabled false, not as an
            // exception.
            var unknown = await client.IsEnabledAsync(new FeatureFlagsEnabledRequest("delta"));
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
            Assert.False(unknown.IsEnabled);

            // Only this test asks for flags, so asked[0] and asked[1] are taken to be its alpha
            // and beta requests, in the order made.
            var asked = _server.Requests.Where(r => r.Url.AbsolutePath.StartsWith("/gateway/featureflags/")).ToList();
            Assert.Equal("/gateway/featureflags/alpha", asked[0].Url.AbsolutePath);
            Assert.Equal("tests", asked[0].Headers["x-ads-acm-namespace"]);
            Assert.Equal("C4R-tests", asked[0].Headers["x-ads-ctx-tenant"]);
            Assert.Equal("TESTS", asked[0].Headers["x-ads-consumer-src"]);
            // One session id is kept across the client's requests, while each request gets its own
            // correlation id.
            Assert.Equal(asked[0].Headers["x-ads-ctx-session"], asked[1].Headers["x-ads-ctx-session"]);
            Assert.NotEqual(asked[0].Headers["x-ads-correlation-id"], asked[1].Headers["x-ads-correlation-id"]);
            Assert.StartsWith("OAuth ", asked[0].Headers["Authorization"]);
            Assert.Contains("oauth_consumer_key=\"flags-key\"", asked[0].Headers["Authorization"]);
        }

        [Fact]
        public async Task Analytics_post_the_log_items_properties_with_their_facets()
        {
            var item = new LogItem();
            item.SetModelGuid("model-1");
            item.SetNumberOfElements(42);
            var client = ApplicationServices.Instance.GetAnalyticsClient();

            await client.LogAnalytics(new LogAnalyticsRequest(item));
            await client.LogAnalytics(new LogAnalyticsRequest(new Dictionary<string, object> { { "event", "opened" } }));

            var posted = _server.Events.First(e => e.ContainsKey(SkyBaseFacet.ModelGuid));
            Assert.Equal("model-1", posted[SkyBaseFacet.ModelGuid]);
            // 42L, not 42: Assert.Equal compares the boxed value with Equals, and a long never
            // equals a boxed int, so the value must come back as a long.
            Assert.Equal(42L, posted[SkyClientFacet.NumberOfElements]);
            Assert.Contains("skybase", (string)posted[BaseFacet.FacetsIncluded]);
            Assert.Contains("skyclient", (string)posted[BaseFacet.FacetsIncluded]);
            Assert.Contains(_server.Events, e => e.ContainsKey("event") && (string)e["event"] == "opened");
            var request = _server.Requests.Last(r => r.Url.AbsolutePath == "/gateway/analytics");
            Assert.Equal("C4R-tests", request.Headers["x-ads-ctx-tenant"]);
            // Analytics go out with the tenant header but unsigned, unlike the OAuth-signed
            // feature-flag requests.
            Assert.Null(request.Headers["Authorization"]);
        }
    }
}
