// Stand-in for the desktop sign-in middleware (not rebuilt): only the members the cache service core (008) calls.
// The signed-in user is the one appSettings "SignedInUser" names (none when it is empty or missing); the
// authorization header is a bearer value computed from the user, the verb, the URL and its parameters.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.C4R.SingleSignOn.Middleware
{
    /// <summary>
    ///     The sign-in library a user signed in with.
    /// </summary>
    public interface ISSOSdk
    {
        bool IsCommercialEnvironment();
        string SDKDisplayName();
    }

    public interface ISSOMiddleware : IDisposable
    {
        IEnumerable<string> GetLoggedInUsers();
        ISSOSdk GetPreferredSSO(string userId);
        string GetAuthorizationHeader(string url, int requestType, List<KeyValuePair<string, string>> requestParams);
        string GetIdToken();
        bool IsFedRampEnvironment();
    }

    public class SettingsSSOMiddleware : ISSOMiddleware, ISSOSdk
    {
        private string User => ConfigurationManager.AppSettings["SignedInUser"];

        public IEnumerable<string> GetLoggedInUsers() => string.IsNullOrEmpty(User) ? new string[0] : new[] { User };

        public ISSOSdk GetPreferredSSO(string userId) => userId == User ? this : null;

        public string GetAuthorizationHeader(string url, int requestType, List<KeyValuePair<string, string>> requestParams)
        {
            var text = $"{User}|{requestType}|{url}|" + string.Join("&", (requestParams ?? new List<KeyValuePair<string, string>>()).Select(p => p.Key + "=" + p.Value));
            using (var sha = SHA256.Create())
            {
                return "Bearer " + Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        public string GetIdToken() => string.IsNullOrEmpty(User) ? null : "id-" + User;

        public bool IsFedRampEnvironment() => string.Equals(ConfigurationManager.AppSettings["IsFedRampEnvironment"], "true", StringComparison.OrdinalIgnoreCase);

        public bool IsCommercialEnvironment() => !IsFedRampEnvironment();

        public string SDKDisplayName() => "settings sign-in";

        public void Dispose()
        {
        }
    }
}
