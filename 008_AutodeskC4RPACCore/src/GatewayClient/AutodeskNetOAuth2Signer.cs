/*
 * Adapts IPacAuth to the HTTP client's request-signer contract. Only header signing produces a
 * value: the string from GetSignedURL, parsed as an Authorization header. Payload and custom
 * signing return empty Maybe values, and invalidation does nothing.
 */
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Http;

namespace Autodesk.C4R.PAC.Core.GatewayClient
{
    public class AutodeskNetOAuth2Signer : IRestRequestSigner
    {
        private readonly IPacAuth _pacAuth;

        public AutodeskNetOAuth2Signer(IPacAuth pacAuth)
        {
            _pacAuth = pacAuth;
        }

        public Task<Maybe<AuthenticationHeaderValue>> SignAsHeader(IRestClientContext context, CancellationToken cancellationToken)
        {
            // The signed value is requested from IPacAuth on every call.
            // AuthenticationHeaderValue.Parse throws FormatException if the returned string is not
            // a valid header value.
            return Task.FromResult<Maybe<AuthenticationHeaderValue>>(AuthenticationHeaderValue.Parse(_pacAuth.GetSignedURL(string.Empty, 0, null)));
        }

        public Task<Maybe<string>> SignAsPayload(IRestClientContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(Maybe.Empty<string>());
        }

        public Task<Maybe<T>> SignAsCustom<T>(IRestClientContext context, CancellationToken cancellationToken) where T : class
        {
            return Task.FromResult<Maybe<T>>(Maybe.Empty<T>());
        }

        public void InvalidateSigning(IRestClientContext context)
        {
        }
    }
}
