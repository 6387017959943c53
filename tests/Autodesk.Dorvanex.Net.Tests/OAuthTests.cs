/*
 * Checks OAuth 1.0a signing end to end. A header from OAuthManager is sent through HttpClient to a
 * LocalServer, and Verify then plays the server's part: it recomputes the HMAC-SHA1 signature from
 * the recorded request and compares it with the one in the header. A second test checks the
 * two-legged header built from fixed credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Tests;
using Xunit;

namespace Autodesk.Dorvanex.Net.Tests
{
    public class OAuthTests
    {
        /// <summary>
        /// Percent-encodes as OAuth signing needs. EscapeDataString may leave ! * ' ( ) as they
        /// are, so they are replaced explicitly; for example "a(b)" becomes "a%28b%29".
        /// </summary>
        private static string Encode(string value)
        {
            return Uri.EscapeDataString(value).Replace("!", "%21").Replace("*", "%2A").Replace("'", "%27").Replace("(", "%28").Replace(")", "%29");
        }

        /// <summary>
        ///     What the server does with an OAuth 1.0a request: rebuilds the signature base from the request and the
        ///     header's parameters and signs it with the secrets it knows.
        /// </summary>
        private static bool Verify(LocalServer.Hit hit, string consumerSecret, string tokenSecret)
        {
            // Drops the scheme word; what remains is comma-separated key="value" pairs.
            var header = hit.Headers["Authorization"].Substring("OAuth ".Length);
            // Splitting on the first '=' only keeps any '=' inside a value. Quotes are trimmed and
            // values unescaped so that all of them are re-encoded the same way below.
            var oauth = header.Split(',').Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Trim('"')));
            // The signature is the one oauth_ field left out of the signed parameters.
            var all = new List<KeyValuePair<string, string>>(oauth.Where(p => p.Key != "oauth_signature"));
            // Query parameters are signed too; for the test URI this adds x=1 and y=two words
            // after unescaping.
            foreach (var pair in hit.Url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                all.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(parts[0]), Uri.UnescapeDataString(parts[1])));
            }

            // Each key and value is encoded, joined as key=value and sorted ordinally, so the
            // oauth_ pairs sort before x and y.
            var parameters = string.Join("&", all.Select(p => Encode(p.Key) + "=" + Encode(p.Value)).OrderBy(p => p, StringComparer.Ordinal));
            // The base string joins the method, the URL without its query and the parameter string
            // with '&', each part encoded. The path's space is already %20 in the Uri and is
            // encoded once more here.
            var baseString = hit.Method + "&" + Encode(hit.Url.GetLeftPart(UriPartial.Path)) + "&" + Encode(parameters);
            // The key is the encoded consumer secret and token secret joined by '&', so a wrong or
            // empty token secret gives a different signature.
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecret))))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) == oauth["oauth_signature"];
            }
        }

        [Fact]
        public async Task TheServerCanCheckTheSignature()
        {
            using (var server = new LocalServer((hit, i) => (200, "")))
            using (var client = new HttpClient())
            {
                var uri = new Uri(server.Address, "files/a b?x=1&y=two words");
                var manager = new OAuthManager("consumer", "consumer secret", "token", "token secret");
                var request = new HttpRequestMessage(HttpMethod.Post, uri);
                request.Headers.Authorization = manager.GenerateAuthorizationHeader(HttpMethod.Post, uri);

                await client.SendAsync(request);

                var hit = server.Hits[0];
                Assert.Contains("oauth_token=\"token\"", hit.Headers["Authorization"]);
                // Secrets only go into the HMAC key and must not appear in the header.
                Assert.DoesNotContain("secret", hit.Headers["Authorization"]);
                Assert.True(Verify(hit, "consumer secret", "token secret"));
                // The same request checked with an empty token secret must fail, which shows the
                // token secret is part of the key.
                Assert.False(Verify(hit, "consumer secret", ""));
            }
        }

        [Fact]
        public void TwoLeggedHeaderHasNoToken()
        {
            var header = Autodesk.Dorvanex.Http.HttpClientHelper.Get2LeggedOAuthAuthenticationHeader(
                new Uri("http://127.0.0.1/hubs"), "GET", new FixedCredentials("key", "secret"));

            // With no token, the header is expected to begin directly with the consumer key and
            // then the nonce, with no "OAuth " prefix.
            Assert.StartsWith("oauth_consumer_key=\"key\",oauth_nonce=", header);
            Assert.DoesNotContain("oauth_token", header);
            // An empty consumer key is expected to be rejected at construction.
            Assert.Throws<ArgumentException>(() => new OAuthManager("", "secret"));
        }
    }
}
