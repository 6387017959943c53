using Autodesk.Revit.SSONET;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Web;
using Autodesk.Revit.DB.Collaborate;
using Autodesk.RevitServer.Management.Client;
using Autodesk.Dorvanex.Http;
using Autodesk.Dorvanex;
using System.IO;


namespace Autodesk.Revit.UI.CollaborateBrowser.Services
{
    class ServiceHelper
    {
        /// <summary>
        /// Serializes with the declared type T, which must be a data contract or known type for o.
        /// </summary>
        public static String convertJSON(Type T, Object o)
        {
            MemoryStream ms = new MemoryStream();
            DataContractJsonSerializer ser =
                new DataContractJsonSerializer(T);
            ser.WriteObject(ms, o);
            ms.Position = 0;

            using (StreamReader reader = new StreamReader(ms))
            {
                String ret = reader.ReadToEnd();

                //to remove the explicit json datatype "\/Date(1354563854564)\/"
                ret = ret.Replace("\\/Date(", "").Replace(")\\/", "");
                return ret;
            }            
        }

        public static T parseJSON<T>(String jsonString)
        {

            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                return (T)(new DataContractJsonSerializer(typeof(T))).ReadObject(ms);
            }
        }

        /// <summary>
        /// Blocks until the task finishes; a failure rethrows its first inner exception before
        /// Result is read.
        /// </summary>
        public static String getJSONFromTask<T>(Task<T> task)
        {
            runTask<T>(task);
            return convertJSON(typeof(T), task.Result);
        }

        public static void runTask<T>(Task<T> task)
        {
            try
            {
                task.Wait();
            }
            catch (AggregateException e)
            {
                // Rethrowing the inner exception loses its original stack trace but lets callers
                // catch the real error type; only the first inner exception is kept.
                throw e.InnerException;
            }   
        }

        public static String getLoginName()
        {
            return ManageSSO.getLoginUserName();
        }

        public static String getLoginId()
        {
            return ManageSSO.getLoginUserId();
        }

        /// <summary>
        /// Returns the current user id and token, forcing an interactive login when either is
        /// missing; a failed or expired login throws with a NonAuthoritativeInformation status.
        /// </summary>
        public static Object getCredentials()
        {
            dynamic ret = new { user = ManageSSO.getLoginUserId(), token = ManageSSO.getAccessToken() };
            if (String.IsNullOrEmpty(ret.user) || String.IsNullOrEmpty(ret.token))
            {
                //force to login again.
                AdWebServicesBase ows = AdWebServicesBase.GetInstance();
                AdWebServicesBaseUI owsui = AdWebServicesBaseUI.GetInstance();

                if (!owsui.Login())
                {
                    throw new HttpRequestStatusException(HttpStatusCode.NonAuthoritativeInformation);
                }

                if (!ows.IsLoggedIn() || ows.IsLoginExpired())
                {
                    throw new HttpRequestStatusException(HttpStatusCode.NonAuthoritativeInformation);
                }

                // Credentials are read again because the login above may have changed them.
                ret = new { user = ManageSSO.getLoginUserId(), token = ManageSSO.getAccessToken() };
            }
            return ret;
        }



        public static void OpenURL(String url)
        {
            System.Diagnostics.Process.Start(url);
        }



        /// <summary>
        /// The signed URL string from ManageSSO is parsed as an Authorization header value, so it
        /// must be in scheme-plus-parameters form.
        /// </summary>
        public static AuthenticationHeaderValue SignRequest(IRequest request)
        {
            String encodedString = ManageSSO.getSignedUrl(request.UnsignedUri.ToString(), request.Action);
            AuthenticationHeaderValue requestHeader = AuthenticationHeaderValue.Parse(encodedString);
            return requestHeader;
        }

        public static void OxygenRedirectToUrl(String url)
        {
            // The document path contains lots of characters that can not be put into the redirect url
            // directly. However, double encoding them make the Oxygen login web service happy with
            // both of CIFS or HTTP paths, no matter with one of characters inside LaunchProject.ashx
            String encodedUrlRedirectedToServer = HttpUtility.UrlEncode(HttpUtility.UrlEncode(url));

            // get Oxygen url based on preference
            var iCurrentServer = ManageSSO.getServer();
            // An out-of-range preference silently opens nothing.
            if( iCurrentServer < 0 || iCurrentServer >= Constants.OxygenServerUrls.Length)
            {
                return;
            }

            var soxygenUrl = Constants.OxygenServerUrls[iCurrentServer];

            // redirect url
            var builder = new UriStringBuilder(soxygenUrl);
            foreach(var pathComponent in Constants.OAuthRedirectPathComponents)
            {
                builder.PathComponents.Add(pathComponent);
            }

            builder.QueryComponents.Add(Constants.OAuthRedirect, encodedUrlRedirectedToServer);

            // add oauth_* query parameters
            addOAuthQueryParams(builder);

            OpenURL(builder.ToUri().AbsoluteUri);
        }

        /// <summary>
        /// The signer returns a header-style string such as OAuth key="v", key2="v"; stripping
        /// quotes and splitting on spaces and commas leaves the key=value pairs.
        /// </summary>
        public static void addOAuthQueryParams(UriStringBuilder builder)
        {
            // There are four OAuth related query parameters, including:
            // oauth_consumer_key, oauth_signature, oauth_timestamp, oauth_nonce
            // Call Revit Api to build this url and parse it to get query parameters
            string testUrl = builder.ToUri().ToString();
            String sTestUrlSignedByApi = ManageSSO.getSignedUrl(testUrl, 0);

            // parse from string, tokens are space and comma (, and ")
            var tokens = sTestUrlSignedByApi.Replace("\"", "").Split(new char[] { ' ', ',' });
            // remove all tokens except query parameters. Oauth related tokens start with OAuth token
            var query_params = from x in tokens where (x != Constants.OAuth && x.Contains("=")) select x;
            // note that the order of parameters with same key is not specified here.
            foreach (var kv in query_params)
            {
                // Only the first '=' splits, so a value containing '=' is kept whole.
                var a_kv = kv.Split(new char[]{'='}, 2);
                builder.QueryComponents.Add(a_kv[0], a_kv[1]);
            }
        }
    }

}
