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

        public void OnTokenRefreshed()
        {
            ServiceFactory.CreateSignInManager().OnTokenRefreshed();
        }

        public void OnSignedOut()
        {
            ServiceFactory.CreateSignInManager().SignOutSmartMonkey();
        }
    }
}
