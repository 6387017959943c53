using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Dorvanex.A360Client;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.Dorvanex.A360Client.ProjectClient;
using Autodesk.Dorvanex.A360Client.UserClient;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Utility;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.API.Impl
{
    /// <summary>
    /// Users as the hub knows them (search, profiles) mapped to the chat server's users, as the project
    /// service maps the projects' members; and the refresh of the cached users' profiles.
    /// </summary>
    internal class UserProfileService : IUserService
    {
        private readonly IProjectClient _a360ProjectClient;
        private readonly IUserClient _a360UserClient = A360ClientFactory.CreateUserClient(new ExternalCredentials(OAuthHelper.GetSignedUrl));

        public UserProfileService(IProjectClient a360ProjectClient)
        {
            _a360ProjectClient = a360ProjectClient;
        }

        public IList<SearchedUserDataBindingDecorator> SearchUser(string queryKey)
        {
            return SearchUsers(queryKey);
        }

        /// <summary>The users of the user's hubs whose name or e-mail holds the key, with their relation to the user.</summary>
        public IList<SearchedUserDataBindingDecorator> SearchUsers(string queryKey)
        {
            string hostId = UserService.GetCurrentUserId();
            var found = _a360UserClient.SearchUsersAcrossHubsAsync(new SearchUsersAcrossHubsRequest("SearchUsers", queryKey, new Uri(OAuthHelper.GetA360HubRegistry()))).Result;
            return MapToChatUsers(found.searchedUsers)
                .Select(u => new SearchedUserDataBindingDecorator(new UserDataBindingDecorator(u, hostId),
                    MonkeyDataCacheManager.IsMyFriend(hostId, u.Id.ToString()) ? RelationWithMe.Friend : RelationWithMe.Stranger))
                .ToList();
        }

        /// <summary>The cached users' profiles, read again from the chat server.</summary>
        public void RefreshUserProfiles()
        {
            string hostId = UserService.GetCurrentUserId();
            UserDataCache users = MonkeyDataCacheManager.GetUserDataCache(hostId);
            if (users == null || users.Items.Count == 0)
            {
                return;
            }
            MonkeyDataCacheManager.UpdateUserCache(hostId, RestfulAPI.GetUserByIds(users.Items.Select(u => u.UserId).ToList()));
        }

        /// <summary>The chat user of the hub's user (null when the hub or the chat server doesn't know it).</summary>
        public UserDTO GetProfile(string a360Id, string accessToken)
        {
            var profile = _a360ProjectClient.GetUserProfileAsync(new GetUserProfileRequest(accessToken, new Uri(OAuthHelper.GetA360HubRegistry()), a360Id)).Result;
            return profile.UserProfile == null ? null : MapToChatUsers(new[] { profile.UserProfile }).FirstOrDefault();
        }

        private static IEnumerable<UserDTO> MapToChatUsers(IEnumerable<User> a360Users)
        {
            var users = a360Users.Where(x => x.BasicInfo != null && !string.IsNullOrEmpty(x.BasicInfo.Guid))
                .Select(x => new UserDTO { AutodeskID = x.BasicInfo.Guid, DisplayName = x.BasicInfo.FullName, ContactInfo = new ContactInfo { Email = x.BasicInfo.Email } })
                .ToList();
            return users.Count == 0 ? users : RestfulAPI.MapA360ProUsers(users) ?? new List<UserDTO>();
        }
    }
}
