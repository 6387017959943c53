/*
 * Checks the HttpClient retry extensions with RetryOptions. It covers which status codes cause
 * another attempt, how RetryOnRanges widens that to 4xx, and that a supplied
 * ITransientErrorDetectionStrategy overrides the status rules. It also checks that the HTTP
 * settings apply when no options are passed. Each test counts hits on a LocalServer to see how
 * many attempts were made.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Net.Http;
using Microsoft.Practices.TransientFaultHandling;
using Autodesk.Dorvanex.Tests;
using Xunit;
using RetryOptions = Autodesk.Dorvanex.Http.RetryOptions;
using RetryStrategyType = Autodesk.Dorvanex.Http.RetryStrategyType;

namespace Autodesk.Dorvanex.Net.Tests
{
    public class RetryTests
    {
        /// <summary>
        /// Treats every error as permanent, so with it in place no attempt is repeated.
        /// </summary>
        private class NothingIsTransient : ITransientErrorDetectionStrategy
        {
            public bool IsTransient(Exception ex) { return false; }
        }

        private static RetryOptions Fast()
        {
            // Three retries with delays growing by 5 ms (5, 10, 15 ms) keep the tests quick while
            // allowing up to four attempts.
            return new RetryOptions { RetryStrategyType = RetryStrategyType.Progressive, RetryCount = 3, RetryInterval = TimeSpan.FromMilliseconds(5), RetryIncrement = TimeSpan.FromMilliseconds(5) };
        }

        [Fact]
        public async Task ServerErrorsAreRetriedUntilAnswered()
        {
            // Two 502 answers and then a 200 use two of the three retries, so there are 3 hits.
            using (var server = new LocalServer((hit, i) => i < 2 ? (502, "") : (200, "done")))
            using (var client = new HttpClient())
            {
                var response = await client.GetWithRetryAsync(new Uri(server.Address, "x"), Fast());

                Assert.Equal("done", await response.Content.ReadAsStringAsync());
                Assert.Equal(3, server.Hits.Count);
            }
        }

        [Fact]
        public async Task ClientErrorsAreRetriedOnlyWhenTheirRangeIsListed()
        {
            using (var server = new LocalServer((hit, i) => (409, "conflict")))
            using (var client = new HttpClient())
            {
                // By default a 409 is returned after a single attempt.
                var once = await client.PutAsJsonWithRetryAsync(new Uri(server.Address, "x"), new { A = 1 }, Fast());
                Assert.Equal(HttpStatusCode.Conflict, once.StatusCode);
                Assert.Single(server.Hits);

                var options = Fast();
                options.RetryOnRanges.Add(RetryOptions.StatusCodeRange.ClientError4XX);
                await client.PutAsJsonWithRetryAsync(new Uri(server.Address, "x"), new { A = 1 }, options);
                // With 4xx listed, the first attempt plus three retries add 4 hits to the earlier
                // 1, giving 5.
                Assert.Equal(5, server.Hits.Count);
            }
        }

        [Fact]
        public async Task ASuppliedStrategyDecides()
        {
            using (var server = new LocalServer((hit, i) => (500, "")))
            using (var client = new HttpClient())
            {
                var options = Fast();
                // A 500 would otherwise be retried, but this strategy calls it not transient, so
                // there is only one hit.
                options.TransientErrorDetectionStrategy = new NothingIsTransient();

                var response = await client.DeleteWithRetryAsync(new Uri(server.Address, "x"), options);

                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Single(server.Hits);
            }
        }

        [Fact]
        public async Task WithoutOptionsTheHttpSettingsApply()
        {
            using (var server = new LocalServer((hit, i) => (500, "")))
            using (var client = new HttpClient())
            {
                await client.GetWithRetryAsync(new Uri(server.Address, "x"));

                // Three hits for a constant 500 mean the configured defaults allow two retries.
                Assert.Equal(3, server.Hits.Count);
                Assert.Equal(RetryStrategyType.Fixed, RetryOptions.Default.RetryStrategyType);
            }
        }
    }
}
