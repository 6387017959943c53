// Stand-in for the CAD host's sign-in: the session (who is signed in, and the observers told when that
// changes), its login dialog, and the signing of requests with the session's token. Nothing is asked
// of a sign-in service: the login dialog signs in the user the host was given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.Revit.SSONET
{
    public interface IAdWebServicesObserver
    {
        Guid GetId();
        void LoggedIn();
        void LoggingOut();
        void LoggedOut();
        void ServerChanged();
        void TokenRefreshed();
        void AccountCreated();
        bool AboutToLogout();
    }

    public class AdWebServicesBase
    {
        private static readonly AdWebServicesBase sInstance = new AdWebServicesBase();
        private readonly List<IAdWebServicesObserver> mObservers = new List<IAdWebServicesObserver>();

        public static AdWebServicesBase GetInstance() { return sInstance; }

        public string UserName { get; private set; }
        public string UserId { get; private set; }
        public string AccessToken { get; private set; }

        /// <summary>Host side: the index of the sign-in server chosen in the preferences.</summary>
        public int Server { get; set; }

        public bool IsLoggedIn() { return UserId != null; }

        /// <summary>Tokens of the stand-in don't expire.</summary>
        public bool IsLoginExpired() { return false; }

        public void AddObserver(IAdWebServicesObserver observer)
        {
            if (!mObservers.Contains(observer)) mObservers.Add(observer);
        }

        public void RemoveObserver(Guid id) { mObservers.RemoveAll(o => o.GetId() == id); }

        /// <summary>Host side: the observers told when the session changes.</summary>
        public IEnumerable<IAdWebServicesObserver> Observers { get { return mObservers; } }

        /// <summary>Host side: signs the user in with a new token and tells the observers.</summary>
        public void Login(string userName, string userId)
        {
            UserName = userName;
            UserId = userId;
            AccessToken = Guid.NewGuid().ToString("N");
            foreach (var observer in mObservers.ToList()) observer.LoggedIn();
        }

        /// <summary>Host side: signs out, unless an observer objects, and tells the observers.</summary>
        public void Logout()
        {
            if (!mObservers.All(o => o.AboutToLogout())) return;
            foreach (var observer in mObservers.ToList()) observer.LoggingOut();
            UserName = UserId = AccessToken = null;
            foreach (var observer in mObservers.ToList()) observer.LoggedOut();
        }
    }

    /// <summary>The login dialog. The stand-in asks nothing: it signs in the user the host names.</summary>
    public class AdWebServicesBaseUI
    {
        private static readonly AdWebServicesBaseUI sInstance = new AdWebServicesBaseUI();

        public static AdWebServicesBaseUI GetInstance() { return sInstance; }

        /// <summary>Host side: who logs in through the dialog (empty: the user cancels it).</summary>
        public string UserName { get; set; } = Environment.UserName;

        public bool Login()
        {
            if (string.IsNullOrEmpty(UserName)) return false;
            AdWebServicesBase.GetInstance().Login(UserName, UserName);
            return true;
        }
    }
}

namespace Autodesk.Revit.DB.Collaborate
{
    using Autodesk.Revit.SSONET;

    /// <summary>The signed-in session as the document side reads it, and request signing.</summary>
    public static class ManageSSO
    {
        private static AdWebServicesBase Session { get { return AdWebServicesBase.GetInstance(); } }

        public static bool isLoginValid() { return Session.IsLoggedIn() && !Session.IsLoginExpired(); }
        public static string getLoginUserName() { return Session.UserName ?? ""; }
        public static string getLoginUserId() { return Session.UserId ?? ""; }
        public static string getAccessToken() { return Session.AccessToken ?? ""; }
        public static int getServer() { return Session.Server; }

        /// <summary>
        /// An Authorization header value for the request: the user id as the consumer key and a
        /// signature (HMAC-SHA1 with the session's token, hex) of the verb and the URL. Verbs as the
        /// callers number them: 0 GET, 1 POST, 2 HEAD, 3 PUT, 4 DELETE.
        /// </summary>
        public static string getSignedUrl(string url, int verb)
        {
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(getAccessToken())))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(verb + "&" + url));
                return "OAuth oauth_consumer_key=\"" + getLoginUserId() + "\", oauth_signature=\"" + BitConverter.ToString(hash).Replace("-", "") + "\"";
            }
        }
    }
}
