using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Net.Http;
using Autodesk.Dorvanex.Tests;
using Xunit;

namespace Autodesk.Dorvanex.Net.Tests
{
    public class OAuth2Tests
    {
        /// <summary>
        /// Runs a command-line tool and fails the test unless it exits with 0; standard output is
        /// read to its end before waiting, so the tool is not left blocked on a full pipe.
        /// </summary>
        private static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        ///     The signer asks for tokens at https://{host}/ only, so the token server listens on 127.0.0.1:443 with a
        ///     certificate made here, which Mono's listener reads from its folder and its client trusts once synced.
        /// </summary>
        private static void MakeLocalCertificate()
        {
            var folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".config", ".mono", "httplistener");
            // An existing .cer skips every step below, so the key file and the trust from
            // cert-sync are taken as already in place.
            if (File.Exists(Path.Combine(folder, "443.cer")))
            {
                return;
            }

            Directory.CreateDirectory(folder);
            var pem = Path.Combine(folder, "443.pem");
            var key = Path.Combine(folder, "443.key");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -keyout " + key + " -out " + pem);
            Run("openssl", "x509 -outform DER -in " + pem + " -out " + Path.Combine(folder, "443.cer"));
            Run("openssl", "rsa -outform PVK -pvk-none -in " + key + " -out " + Path.Combine(folder, "443.pvk"));
            Run("cert-sync", "--user " + pem);
        }

        [Fact]
        public async Task TheSignerGetsATokenOnceAndReusesIt()
        {
            MakeLocalCertificate();
            // Every request gets status 200 and a JSON token whose access token ends in the
            // lambda's index.
            using (var server = new LocalServer((hit, i) => (200, "{\"token_type\":\"Bearer\",\"expires_in\":\"3599\",\"access_token\":\"token-" + i + "\"}"), "https://127.0.0.1:443/"))
            {
                var signer = new OAuth2RequestSigner();
                var credentials = new FixedCredentials("client", "client secret");
                var first = new RequestMetadata { Method = HttpMethod.Get, Endpoint = new Uri("https://127.0.0.1/models") };
                var second = new RequestMetadata { Method = HttpMethod.Get, Endpoint = new Uri("https://127.0.0.1/projects") };

                await signer.SignAsync(first, null, credentials);
                await signer.SignAsync(second, null, credentials);

                Assert.Equal("Bearer token-0", first.Headers["Authorization"]);
                Assert.Equal("Bearer token-0", second.Headers["Authorization"]);
                // Since both headers carry token-0, a single hit shows that the second SignAsync
                // reused the first token instead of asking again.
                Assert.Single(server.Hits);
                Assert.Equal("/authentication/v1/authenticate", server.Hits[0].Url.AbsolutePath);
                // The body is form-encoded, so the space in the secret arrives as a plus sign.
                Assert.Equal("client_id=client&client_secret=client+secret&grant_type=client_credentials", server.Hits[0].Body);
            }
        }

        [Fact]
        public async Task ARefusalWithNoBodyIsAnUnknownError()
        {
            MakeLocalCertificate();
            using (new LocalServer((hit, i) => (401, ""), "https://127.0.0.1:443/"))
            {
                // The server answers 401 with an empty body, so there is no error code to read and
                // the token reports UNKNOWN.
                var token = await new OAuthManager("127.0.0.1", "client", "wrong secret").GetOAuth2AccessToken();

                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, token.StatusCode);
                Assert.Equal("UNKNOWN", token.ErrorResponse.ErrorCode);
            }
        }
    }
}
