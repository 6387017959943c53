/*
 * Serializable RepositoryBase typed on UserDataBindingDecorator and UserDTO, adding only a
 * parameterless constructor.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.DB
{
    [System.Serializable]
    public class UserDataCache : RepositoryBase<UserDataBindingDecorator, UserDTO>
    {
        public UserDataCache () : base () { }    
    }
}
