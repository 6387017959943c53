/*
 * Keeps one shared instance that holds the signed-in user's credential and profile.
 * UpdateCachedUserInfo stores both at once, while UpdateUserProfile refetches only the profile
 * through RestfulAPI using the id taken from the stored credential. So a credential must be set
 * before UpdateUserProfile, or it asks for an empty id. Each successful update calls
 * UpdateUserProfileToPanelDel, if assigned, after the profile is replaced.
 */
using System.Runtime.CompilerServices;
using Autodesk.SmartMonkey.Contract.DataContracts;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.DBAPI
{
    public class UserService
    {
        private static UserService s_instance;
        public delegate void UpdateProfile();
        public UpdateProfile UpdateUserProfileToPanelDel;
        private Membership_Authenticate_Response m_userCredential;

        private UserDTO m_myProfile;
        public UserDTO Profile { get { return m_myProfile; } }
        private string m_documentGuid = string.Empty;
        private string m_revitAccount = string.Empty;
        private UserService()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same instance afterwards; the
        /// private constructor makes this the only way to get one.
        /// </summary>
        public static UserService GetInstance()
        {
            if (s_instance != null)
            {
                return s_instance;
            }

            s_instance = new UserService();
            return s_instance;
        }

        /// <summary>
        /// Returns an empty string, not an id, until a credential has been stored on the shared
        /// instance.
        /// </summary>
        public static string GetCurrentUserId()
        {
            var loginResp = GetInstance().UserCredential;
            if (loginResp == null)
                return string.Empty;
            return loginResp.UserId.ToString();
        }

        public void UpdateUserProfile()
        {
            var profile = RestfulAPI.GetUserById(GetCurrentUserId());
            // A null result keeps the previous profile and sends no notification.
            if (profile!= null)
            {
                m_myProfile = profile;
                if (UpdateUserProfileToPanelDel!= null)
                    UpdateUserProfileToPanelDel();
            }
        }

        public string GetAutodeskId()
        {
            if (m_myProfile == null)
                return string.Empty;
            return m_myProfile.AutodeskID; 
        }

        public string GetAutodeskUserName()
        {
            if (m_myProfile == null)
                return string.Empty;
            return m_myProfile.AutodeskUserName; 
        }
        public Membership_Authenticate_Response UserCredential
        {
            get { return m_userCredential; }
            set { m_userCredential = value; }
        }

        /// <summary>
        /// If either argument is null, nothing is cached and the panel is not notified. The status
        /// is set to Available before the delegate runs, so the panel shows the user as online.
        /// </summary>
        internal void UpdateCachedUserInfo(UserDTO user, Membership_Authenticate_Response ucro)
        {
            if (user == null || ucro == null) return;
            UserCredential = ucro;
            m_myProfile = user;
            // need to update UI
            m_myProfile.Status = UserOnlineStatus.Available;
            if (UpdateUserProfileToPanelDel != null)
                UpdateUserProfileToPanelDel();
        }
    }
}
