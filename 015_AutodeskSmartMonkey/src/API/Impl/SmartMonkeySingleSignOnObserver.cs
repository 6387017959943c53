using Autodesk.SmartMonkey.SingleSignOn;

namespace Autodesk.SmartMonkey.API.Impl
{
    /// <summary>Follows the cloud sign-in with the chat server's: signed in, token refreshed, signed out.</summary>
    internal class SmartMonkeySingleSignOnObserver : ISingleSignOnObserver
    {
        public void OnSignedIn()
        {
            ServiceFactory.CreateSignInManager().FollowupA360SignIn(false);
        }

        /// <summary>Handed on only while signed in to the chat server, so a refresh passes no entitlement or version check.</summary>
        public void OnTokenRefreshed()
        {
            var signIn = ServiceFactory.CreateSignInManager();
            if (signIn.IsSignedInSMK())
            {
                signIn.OnTokenRefreshed();
            }
        }

        public void OnSignedOut()
        {
            ServiceFactory.CreateSignInManager().SignOutSmartMonkey();
        }
    }
}
