/*
 * Contract for searching users and fetching a profile; the alias makes Profile another name for
 * UserDTO, the type UserService caches.
 */
using System.Collections.Generic;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.Service.Interface
{
    using Profile = UserDTO;

    public interface IUserService
    {
        IList<SearchedUserDataBindingDecorator> SearchUser(string queryKey);
        void RefreshUserProfiles();
        Profile GetProfile(string a360Id, string accessToken);
        IList<SearchedUserDataBindingDecorator> SearchUsers(string queryKey);
    }
}
