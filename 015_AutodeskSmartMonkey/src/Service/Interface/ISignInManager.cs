using System.ComponentModel;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.Service.Interface
{
    /// <summary>
    /// SignedIn is last; the other values are failure or in-between states. Other names of the same states:
    /// ServiceUnavailable also NotNetworkReady, ServerLocationResolveFailed, SignInFailed, SignInDataLoadFailed;
    /// SignedOut also SignInAborted; ProcessingSignOut also BeginSigningOut.
    /// </summary>
    public enum SMKSignInStatus
    {
        SignedOut,
        A360Unentitled,
        ServiceUnavailable,
        ProcessingSignIn,
        ProcessingSignOut,
        Reconnecting,
        SignedIn
    }
    /// <summary>
    /// Raises PropertyChanged so bound views follow SignInStatus.
    /// </summary>
    public interface ISignInManager : INotifyPropertyChanged
    {
        SMKSignInStatus SignInStatus { get; set; }
        void RegisterOxygenObserver();
        void UnRegisterOxygenObserver();
        void SignInA360();
        void SignOutA360();
        bool IsSignedInA360();
        bool IsSignedInSMK();
        void SignOutSmartMonkey();
        /// <summary>
        /// isRetry marks a repeated attempt after an earlier follow-up failed.
        /// </summary>
        void FollowupA360SignIn(bool isRetry);
        void OnTokenRefreshed();
        bool CheckClientVersion();
    }
}
