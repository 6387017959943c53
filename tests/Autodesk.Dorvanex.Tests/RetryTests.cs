/*
 * Checks the HttpClient retry extensions with fixed-interval options. A server failing twice is
 * retried until it answers, and a status listed in StatusCodeExceptions comes back without a
 * retry. Once retries run out, the last failure is returned with its body, and default
 * RetryOptions send just once. LocalServer's hit count shows the number of attempts.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Http;
using Xunit;

namespace Autodesk.Dorvanex.Tests
{
    public class RetryTests
    {
        private static RetryOptions Fast(int retries)
        {
            // Uses a fixed 10 ms delay with the given retry count, so n retries allow n + 1
            // attempts.
            return new RetryOptions { RetryStrategyType = RetryStrategyType.Fixed, RetryCount = retries, RetryInterval = TimeSpan.FromMilliseconds(10) };
        }

        [Fact]
        public async Task FailsTwiceThenAnswers()
        {
            // Hits 0 and 1 get 500 and hit 2 gets 200, so three retries are enough and 3 hits are
            // made.
            using (var server = new LocalServer((hit, i) => i < 2 ? (500, "busy") : (200, "{\"ok\":true}")))
            using (var client = new HttpClient())
            {
                var response = await client.GetWithRetryAsync(new Uri(server.Address, "items"), Fast(3));

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("{\"ok\":true}", await response.Content.ReadAsStringAsync());
                Assert.Equal(3, server.Hits.Count);
            }
        }

        [Fact]
        public async Task StatusCodeExceptionComesBackAtOnce()
        {
            using (var server = new LocalServer((hit, i) => (404, "missing")))
            using (var client = new HttpClient())
            {
                var options = Fast(3);
                // Listing 404 makes it final at once, giving a single hit.
                options.StatusCodeExceptions.Add(HttpStatusCode.NotFound);

                // Takes a factory rather than a message because each attempt needs a fresh
                // HttpRequestMessage.
                var response = await client.SendWithRetryAsync(() => new HttpRequestMessage(HttpMethod.Delete, new Uri(server.Address, "items/1")), options);

                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Single(server.Hits);
                Assert.Equal("DELETE", server.Hits[0].Method);
            }
        }

        [Fact]
        public async Task LastFailureIsReturnedWithItsContent()
        {
            using (var server = new LocalServer((hit, i) => (503, "down " + i)))
            using (var client = new HttpClient())
            {
                // One retry gives two attempts, hits 0 and 1, and the body read is "down 1" from
                // the last one.
                var response = await client.PostAsJsonWithRetryAsync(new Uri(server.Address, "items"), new { Name = "a" }, Fast(1));

                Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
                Assert.Equal("down 1", await response.Content.ReadAsStringAsync());
                // The retried request carries the same JSON body as the first.
                Assert.Equal("{\"Name\":\"a\"}", server.Hits[1].Body);
            }
        }

        [Fact]
        public async Task NoneStrategySendsOnce()
        {
            using (var server = new LocalServer((hit, i) => (500, "")))
            using (var client = new HttpClient())
            {
                // Default options are expected to mean no retries.
                var response = await client.GetWithRetryAsync(new Uri(server.Address, "items"), new RetryOptions());

                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Single(server.Hits);
            }
        }
    }
}
