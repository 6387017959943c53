/*
 * Signs outgoing web service requests with the current SSO session. When a login is valid, it asks
 * ManageSSO for a signed value for the request's URI and HTTP method and puts that value in the
 * Authorization header. The work is synchronous and the returned task is already complete. Without
 * a valid login the request is left unsigned.
 */
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Net;
using Autodesk.Revit.DB.Collaborate;
using System;
using System.Threading.Tasks;

namespace SkyscraperClientHost
{
    class SSOSigner : IWebServiceRequestSigner
    {
        #region IWebServiceRequestSigner Members
        public Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials)
        {
            if (ManageSSO.isLoginValid())
            {
                // Any method other than GET, POST, HEAD, PUT or DELETE throws here, directly from
                // SignAsync rather than through the returned task.
                var method = MapHttpMethodToInt(data.Method);
                string signedUrl = ManageSSO.getSignedUrl(data.RequestUri.ToString(), method);

                // Parse throws FormatException if the signed value is not valid header syntax;
                // otherwise the header is written back in its normalised form.
                var authHeader = System.Net.Http.Headers.AuthenticationHeaderValue.Parse(signedUrl);
                data.Headers["Authorization"] = authHeader.ToString();
            }

            return Task.FromResult(0);
        }
        #endregion

        #region Helper methods

           /// <summary>
        /// Map a <see cref="System.Net.Http.HttpMethod"/> instance to the corresponding integer value
        /// that the SignAssertion <c>getSignedUrl()</c> method expects.
        /// </summary>
        private int MapHttpMethodToInt(System.Net.Http.HttpMethod method)
        {
            if (method == System.Net.Http.HttpMethod.Get)
                return 0;

            if (method == System.Net.Http.HttpMethod.Post)
                return 1;

            if (method == System.Net.Http.HttpMethod.Head)
                return 2;

            if (method == System.Net.Http.HttpMethod.Put)
                return 3;

            if (method == System.Net.Http.HttpMethod.Delete)
                return 4;

            // Methods such as PATCH or OPTIONS have no code in this mapping and end here.
            throw new InvalidOperationException("Invalid HttpMethod passed to SSOSigner: " + method.ToString());
        }

        #endregion
    }
}
