using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    ///     A request containing Models.
    /// </summary>
    public interface IModelRequest : IRequest
    {
        /// <summary>
        ///     The model object.
        /// </summary>
        Model? Model { get; set; }
    }
}
