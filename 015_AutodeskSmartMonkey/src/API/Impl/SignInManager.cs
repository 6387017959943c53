using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Autodesk.Dorvanex.A360Client;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Events;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.SingleSignOn;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.Version;
using SmartMonkey.Common;
using SmartMonkeyDB.Interface;

namespace Autodesk.SmartMonkey.API.Impl
{
    /// <summary>
    /// Manage signin and signout for smart monkey
    /// </summary>
    internal class SignInManager : ISignInManager, INotifyPropertyChanged
    {
        private SMKSignInStatus m_signInStatus;
        private IProjectService _projectService;
        private readonly SmartMonkeySingleSignOnObserver _observer = new SmartMonkeySingleSignOnObserver();

        [System.Runtime.InteropServices.DllImportAttribute("winInet.dll")]
        static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);

        public SignInManager(IProjectService projectService)
        {
            _projectService = projectService;
            // This event will be raised when the availability of the network changes. 
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            // Network loss and server-side breaks both end in CompleteSignOut via OnNetworkBroken.
            EventBase<NetworkBrokenEvent, NetworkBrokenEventArgs>.Instance.Subscribe(OnNetworkBroken);
        }

        /// <summary>
        /// Destructor for SignInManager.
        /// </summary>
        ~SignInManager()
        {
            EventBase<NetworkBrokenEvent, NetworkBrokenEventArgs>.Instance.Unsubscribe(OnNetworkBroken);
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        }

        public SMKSignInStatus SignInStatus
        {
            get
            {
                return m_signInStatus;
            }
            set
            {
                // Notifies only on real changes. The setter is also called from worker threads
                // (see CheckNetworkAndSignIn), so handlers may run off the UI thread.
                if (value != m_signInStatus)
                {
                    m_signInStatus = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Register SmartMonkeySingleSignOnObserver as process monitor in Autodesk.SmartMonkey.SingleSignOn.ManageWebServiceUI
        /// </summary>
        public void RegisterOxygenObserver()
        {
            ManageWebServiceUI.GetInstance().AddObserver(_observer);
        }

        /// <summary>
        /// UnRegister SmartMonkeySingleSignOnObserver as process monitor in Autodesk.SmartMonkey.SingleSignOn.ManageWebServiceUI
        /// </summary>
        public void UnRegisterOxygenObserver()
        {
            ManageWebServiceUI.GetInstance().RemoveObserver(_observer);
        }

        /// <summary>
        /// Sign in A360
        /// </summary>
        public void SignInA360()
        {
            ManageWebServiceUI.GetInstance().Login();
        }

        /// <summary>
        /// Signout smartmonkey before Oxygen Signout, when get user from Oxgen, Oxgen situation may not be exist.
        /// </summary>
        public void SignOutA360()
        {
            PreSignOutEventArgs args = new PreSignOutEventArgs();
            EventBase<PreSignOutEvent, PreSignOutEventArgs>.Instance.Publish(args);
            ManageWebServiceUI.GetInstance().Logout();
        }

        /// <summary>
        /// Whether A360 is signed in
        /// </summary>
        /// <returns>Whether A360 is signed in</returns>
        public bool IsSignedInA360()
        {
            return ManageWebServiceUI.GetInstance().IsLoggedIn();
        }

        /// <summary>
        /// Whether Smart Monkey is signed in, which also requires A360 being signed in
        /// </summary>
        /// <returns>Whether Smart Monkey is signed in</returns>
        public bool IsSignedInSMK()
        {
            // Both must hold: a stale SignedIn status does not count once A360 is signed out.
            return IsSignedInA360() && SignInStatus == SMKSignInStatus.SignedIn;
        }

        /// <summary>
        /// SignOut smart monkey
        /// </summary>
        public void SignOutSmartMonkey()
        {
            // Skipped when already signed out, so SignOutEvent is not published twice.
            if (SignInStatus != SMKSignInStatus.SignedOut)
            {
                CompleteSignOut();
            }
        }

        /// <summary>
        /// Sign in smart monkey with the user information of the A360 sign in
        /// </summary>
        public void FollowupA360SignIn(bool isRetry)
        {
            // Reconnecting marks an automatic retry after a sign-out; ProcessingSignIn marks a
            // first attempt.
            if (isRetry)
            {
                SignInStatus = SMKSignInStatus.Reconnecting;
            }
            else
            {
                SignInStatus = SMKSignInStatus.ProcessingSignIn;
            }
            string userInfo = ManageWebServiceUI.GetInstance().GetUserInfoXMLStr();
            if (!string.IsNullOrEmpty(userInfo))
            {
                CheckNetworkAndSignIn(userInfo);
            }
        }

        public void OnTokenRefreshed()
        {
            if (!IsSignedInA360())
            {
                return;
            }
            UserDTO user = new UserDTO();
            Membership_Authenticate_Response ucro = null;
            string userInfoStr = ManageWebServiceUI.GetInstance().GetUserInfoXMLStr();
            // ucro is captured by both lambdas. The continuation runs after the task ends, even if
            // it threw; in that case ucro stays null and the cache is not touched.
            Task.Factory.StartNew(() =>
                {
                    UpdateSmartMonkeyUser(user, out ucro, userInfoStr);
                }, TaskCreationOptions.PreferFairness).ContinueWith(t =>
                {
                    if (ucro != null)
                    {
                        // Server values replace the id and the display name built from the XML.
                        user.Id = ucro.UserId;
                        user.DisplayName = ucro.UserName;
                        UserService.GetInstance().UpdateCachedUserInfo(user, ucro);
                    }
                });
        }

        private bool UpdateSmartMonkeyUser(UserDTO user, out Membership_Authenticate_Response ucro, string userInfoStr)
        {
            ucro = null;

            // Null or empty input returns false before any XML is parsed.
            if (string.IsNullOrEmpty(userInfoStr))
            {
                return false;
            }

            XmlDocument doc = XmlHelper.LoadXmlSafely(userInfoStr);
            // A missing field returns null and leaves the existing value on user untouched.
            string email = GetFieldFromXml(doc, "Email");
            if (email != null)
            {
                user.ContactInfo.Email = email;
            }

            string autodeskId = GetFieldFromXml(doc, "Id");
            if (autodeskId != null)
            {
                user.AutodeskID = autodeskId;
            }
            string autodeskName = GetFieldFromXml(doc, "UserName");
            if (autodeskName != null)
            {
                user.AutodeskUserName = autodeskName;
            }
            string firstName = GetFieldFromXml(doc, "FirstName");
            string lastName = GetFieldFromXml(doc, "LastName");
            // "Ann" and "Lee" give "Ann Lee", only "Ann" gives "Ann " with a trailing space, and
            // neither gives an empty string. CompleteSignIn later replaces this with the server's
            // UserName.
            user.DisplayName = (firstName == null ? string.Empty : firstName + " ") + (lastName == null ? string.Empty : lastName);
            string avatar = GetFieldFromXml(doc, "SizeX50");
            if (avatar != null)
            {
                user.AvatarPath = avatar;
            }
            string company = GetFieldFromXml(doc, "Company");
            if (company != null)
            {
                user.JobProfile.Company = company;
            }
            string country = GetFieldFromXml(doc, "Country");
            if (country != null)
            {
                user.Location.Address.Country = country;
            }
            string state = GetFieldFromXml(doc, "State");
            if (state != null)
            {
                user.Location.Address.State = state;
            }
            string city = GetFieldFromXml(doc, "City");
            if (city != null)
            {
                user.Location.Address.City = city;
            }
            string zipCode = GetFieldFromXml(doc, "Zipcode");
            if (zipCode != null)
            {
                user.Location.Address.ZipCode = zipCode;
            }
            string jobTitle = GetFieldFromXml(doc, "JobTitle");
            if (jobTitle != null)
            {
                user.JobProfile.JobPosition = jobTitle;
            }

            user.Type = UserCredentialType.Oxygen;
            // A null response is the failure signal that makes the CheckNetworkAndSignIn loop
            // retry.
            ucro = RestfulAPI.UpdateSmartMonkeyUser(user);
            if (ucro == null)
            {
                return false;
            }
            return true;
        }

        public bool CheckClientVersion()
        {
            try
            {
                ClientVersionControlDTO version = RestfulAPI.GetClientVersionControlInfo();
                if (version == null)
                {
                    return false;
                }

                // Only a version below the minimum publishes the forced update. A null response or
                // an exception also returns false, but without that event.
                if (VersionManager.GetClientVersion() < version.AcceptableLowestVersion)
                {
                    EventBase<VersionUpdateEvent, VersionUpdateEventArgs>.Instance.Publish(new VersionUpdateEventArgs()
                    {
                        Type = VersionUpdateType.OutOfDate,
                        VersionDetail = version
                    });
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(typeof(SignInManager), e.ToString(), e);
                return false;
            }
        }

        private string GetFieldFromXml(XmlDocument doc, string fieldName)
        {
            // Takes the first element with this tag anywhere in the document. InnerXml keeps
            // markup and escaped characters as they are.
            XmlNodeList nodeLit = doc.GetElementsByTagName(fieldName);
            if (nodeLit.Count > 0)
            {
                return nodeLit[0].InnerXml;
            }
            return null;
        }

        private bool SignInSmartMonkey(String userInfoStr)
        {
            UserDTO user = new UserDTO();
            Membership_Authenticate_Response ucro = null;
            bool isParseSuccess = UpdateSmartMonkeyUser(user, out ucro, userInfoStr);

            if (!isParseSuccess)
            {
                return false;
            }

            // CompleteSignIn is queued rather than awaited. True means the server accepted the
            // user, not that sign-in has finished.
            DBProxyHelper.DBProxy.BeginInvoke(() =>
            {
                CompleteSignIn(user, ucro);
            });

            return true;
        }

        /// <summary>
        /// Smart Monkey sign in operation related with Oxygen output directly,Security API
        /// </summary>
        /// <param name="user">User information</param>
        /// <param name="ucro">Smart Monkey authentication user information</param>
        private void CompleteSignIn(UserDTO user, Membership_Authenticate_Response ucro)
        {
            try
            {
                if (user == null || ucro == null)
                {
                    return;
                }
                Membership_Authenticate_Response dataReturned = null;
                if (user != null)
                {
                    dataReturned = ucro;
                    UserService userService = UserService.GetInstance();
                    user.Id = dataReturned.UserId;
                    user.DisplayName = dataReturned.UserName;
                    userService.UpdateCachedUserInfo(user, dataReturned);
                    // Status becomes SignedIn before the cache is loaded. An empty user id returns
                    // without publishing SignInEvent, and the status stays SignedIn.
                    SignInStatus = SMKSignInStatus.SignedIn;

                    string userId = UserService.GetCurrentUserId();
                    //Deserialize all the known groups info into cache
                    if (string.IsNullOrEmpty(userId))
                    {
                        return;
                    }
                    MonkeyDataCache.DeSerialize(userId);
                    //Refresh cached contacts for the group through polling
                    MonkeyDataCacheManager.UpdateContacts(userId);
                    SignInEventArgs args = new SignInEventArgs();
                    args.UserId = userId;
                    EventBase<SignInEvent, SignInEventArgs>.Instance.Publish(args);
                }
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(this, e.ToString(), e);
            }
        }

        /// <summary>
        /// Sign out smart monkey related with Oxygen sign out and Security API/UI
        /// </summary>
        private void CompleteSignOut(bool isSMKServiceAvailable = true)
        {
            PreSignOutEventArgs args = new PreSignOutEventArgs();
            // When smart monkey loses server connectivity, update channel will failed and keep retrying even it is sign out because
            // timer interval donot match update channel interval when server connect is normal. Thus it is needed to keep health check timer
            // alive in this situation. If server connection is normal, timer from prior sign in is disposed after the time interval passed.
            args.isKeepHealthCheckTimer = !isSMKServiceAvailable;
            // Channel update timer will raise channel update timer by UI thread, so need dispatcher to avoid reentrance problem. 
            EventBase<PreSignOutEvent, PreSignOutEventArgs>.Instance.Publish(args);

            // Log cleanup is fire-and-forget and does not delay sign-out.
            Task.Factory.StartNew(() =>
            {
                FileUtilities.CleanupExpiredLogs(FileUtilities.GetLogFolder(), CommonUtilities.GetLogExpiredDays());
            });

            //Cache kernel service data for roaying support
            string userId = UserService.GetCurrentUserId();
            if (!string.IsNullOrEmpty(userId))
            {
                MonkeyDataCache.Serialize(userId);
            }
            //assume logout successfully.
            DBProxyHelper.DBProxy.BeginInvoke(() =>
            {
                // Runs later on the DBProxy queue, so callers return before the status changes.
                SignInStatus = SMKSignInStatus.SignedOut;
                if (UserService.GetInstance().UserCredential != null)
                {
                    // When the service is unreachable, the credential is kept; only a normal
                    // sign-out clears it.
                    if (isSMKServiceAvailable)
                    {
                        UserService.GetInstance().UserCredential = null;
                    }
                    SignOutEventArgs sargs = new SignOutEventArgs();
                    sargs.UserId = userId;
                    LogUtilities.LogWarn(this, "Sign out Smart Monkey in UserService.CompleteSignout.", null);
                    EventBase<SignOutEvent, SignOutEventArgs>.Instance.Publish(sargs);
                    //Consider user relogin Oxgen when Boss service unavailable.
                    if (IsSignedInA360() && !IsSignedInSMK())
                    {
                        LogUtilities.LogWarn(this, "Sign in Smart Monkey in UserService.CompleteSignout.", null);
                        FollowupA360SignIn(true);
                    }
                }
            });
        }

        /// <summary>
        /// When a network availability change event happends and current network is not available, raise event to Application Controller to sign out user.
        /// </summary>
        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only loss of availability is acted on; regaining the network raises nothing.
            if (e.IsAvailable == true)
            {
                return;
            }

            var args = new NetworkBrokenEventArgs();
            args.Sender = sender;
            // Always false at this point, since available networks returned above.
            args.isNetWorkAvailable = e.IsAvailable;
            EventBase<NetworkBrokenEvent, NetworkBrokenEventArgs>.Instance.Publish(args);
        }

        private void OnNetworkBroken(NetworkBrokenEventArgs args)
        {
            // A recovery (the service available again) keeps the credential and signs in again if the outage signed out.
            if (args.isSMKServiceAvailable)
            {
                if (IsSignedInA360() && !IsSignedInSMK())
                {
                    FollowupA360SignIn(true);
                }
                return;
            }
            //It is triggered sign out by server connection down
            CompleteSignOut(args.isSMKServiceAvailable);
        }

        private void CheckNetworkAndSignIn(string userInfo)
        {
            Task.Factory.StartNew(() =>
            {
                // Offline, the entitlement and version checks are skipped and the retry loop below
                // waits for the connection.
                if (GetInternetState())
                {
                    // Short-circuits: the version is checked only for entitled users. Each check
                    // sets its own status or event before this return.
                    if (!CheckA360Entitlement() || !CheckClientVersion())
                    {
                        return;
                    }
                }
                // The delay doubles before each sleep: 1000, 2000, 4000, 8000 and 16000 ms, about
                // 31 s in total. The last sleep happens even after the fifth failure.
                int threadSleepInterval = 500;
                for (int i = 0; i < 5; i++)
                {
                    if (GetInternetState() && SignInSmartMonkey(userInfo))
                    {
                        return;
                    }
                    LogUtilities.LogWarn(this, "Sign in Smart Monkey when sign in web access failure in UserService.OnSignInSmartMonkey", null);
                    threadSleepInterval = 2 * threadSleepInterval;
                    Thread.Sleep(threadSleepInterval);
                }
                //Wait until SMK Status Viewer updated.
                SignInStatus = SMKSignInStatus.ServiceUnavailable;
            });
        }

        private bool CheckA360Entitlement()
        {
            try
            {
                // Having a non-personal hub is what counts as A360 entitlement.
                if (_projectService.HasNonPersonalHubs())
                {
                    return true;
                }
                SignInStatus = SMKSignInStatus.A360Unentitled;
                return false;
            }
            catch (AggregateException ex1)
            {
                // Only the first inner exception is inspected. Only a request timeout counts as
                // the service being unavailable; every other failure is treated as unentitled.
                A360ClientSDKException ex = ex1.InnerException as A360ClientSDKException;
                if (ex != null && (ex.ErrorCode == ErrorCode.RequestTimeout))
                {
                    SignInStatus = SMKSignInStatus.ServiceUnavailable;
                }
                else
                {
                    SignInStatus = SMKSignInStatus.A360Unentitled;
                }
                return false;
            }
            catch (Exception e)
            {
                // Non-aggregate failures are logged; aggregate ones above are not.
                SignInStatus = SMKSignInStatus.A360Unentitled;
                LogUtilities.LogWarn(this, e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Whether the machine has an internet connection
        /// </summary>
        private bool GetInternetState()
        {
            int i = 0;
            // The connection flags written to i are ignored; only the boolean result matters. The
            // reserved argument is 0.
            if (!InternetGetConnectedState(ref i, 0))
                return false;
            return true;
        }

        /// <summary>
        /// Property change event
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify the changes of the property
        /// </summary>
        /// <param name="propertyName">The name of property</param>
        protected void NotifyPropertyChanged([CallerMemberName]String propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
