// Stand-in for the host's cloud sign-in UI (the session, its login and logout, the signed-in user's
// details and the observers told when they change), which is not rebuilt. Its login asks nothing: it
// signs in the user its appSettings name ("SignInUser.{field}": Id, UserName, Email, FirstName,
// LastName, ...) and signs requests for that user (OAuth 1.0a, three-legged) with the consumer
// "SignInConsumerKey" and "SignInConsumerSecret" and the session's token "SignInToken" and "SignInTokenSecret"
// (none given: two-legged, for the consumer alone).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Autodesk.Dorvanex.Net;

namespace Autodesk.SmartMonkey.SingleSignOn
{
    /// <summary>Told when the session changes.</summary>
    public interface ISingleSignOnObserver
    {
        void OnSignedIn();
        void OnTokenRefreshed();
        void OnSignedOut();
    }

    public class ManageWebServiceUI
    {
        private const string UserPrefix = "SignInUser.";
        private static readonly ManageWebServiceUI s_instance = new ManageWebServiceUI();
        private readonly List<ISingleSignOnObserver> _observers = new List<ISingleSignOnObserver>();
        private XElement _user;

        public static ManageWebServiceUI GetInstance() { return s_instance; }

        /// <summary>Host side: the observers told when the session changes.</summary>
        public IEnumerable<ISingleSignOnObserver> Observers { get { lock (_observers) return _observers.ToList(); } }

        public void AddObserver(ISingleSignOnObserver observer)
        {
            lock (_observers) if (!_observers.Contains(observer)) _observers.Add(observer);
        }

        public void RemoveObserver(ISingleSignOnObserver observer)
        {
            lock (_observers) _observers.Remove(observer);
        }

        public bool IsLoggedIn() { return _user != null; }

        /// <summary>Signs in the user the settings name (none named: the login is cancelled) and tells the observers.</summary>
        public bool Login()
        {
            var fields = ConfigurationManager.AppSettings.AllKeys.Where(k => k.StartsWith(UserPrefix)).ToList();
            if (!fields.Any()) return false;
            _user = new XElement("User", fields.Select(k => new XElement(k.Substring(UserPrefix.Length), ConfigurationManager.AppSettings[k])));
            foreach (var observer in Observers) observer.OnSignedIn();
            return true;
        }

        /// <summary>Ends the session, then tells the observers.</summary>
        public void Logout()
        {
            _user = null;
            foreach (var observer in Observers) observer.OnSignedOut();
        }

        /// <summary>Host side: the session's token was renewed.</summary>
        public void RefreshToken()
        {
            foreach (var observer in Observers) observer.OnTokenRefreshed();
        }

        /// <summary>The signed-in user's details as XML (one element a field), or null when signed out.</summary>
        public string GetUserInfoXMLStr()
        {
            var user = _user;
            return user == null ? null : user.ToString();
        }

        /// <summary>The OAuth parameters that sign the request for the session's consumer and token (null when signed out).</summary>
        public string GetSignedUrl(Uri url, string method)
        {
            if (!IsLoggedIn()) return null;
            var settings = ConfigurationManager.AppSettings;
            var manager = new OAuthManager(settings["SignInConsumerKey"], settings["SignInConsumerSecret"], settings["SignInToken"], settings["SignInTokenSecret"]);
            return manager.GenerateAuthorizationHeader(new HttpMethod(method), url).Parameter;
        }
    }
}
