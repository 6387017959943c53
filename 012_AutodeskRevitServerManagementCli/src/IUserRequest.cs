using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    ///     A request containing a user.
    /// </summary>
    public interface IUserRequest : IRequest
    {
        /// <summary>
        ///     The user object.
        /// </summary>
        User? User { get; set; }
    }
}
