using System;
using System.Collections.Generic;
using Autodesk.Dorvanex.Configuration;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    ///     WL Project management basic request interface.
    /// </summary>

    public interface IRequest
    {
        /// <summary>
        ///     The project object.
        /// </summary>
        Project Project { get; set; }
        /// <summary>
        ///     The endpoint configuration section.
        /// </summary>
        EndpointElement Endpoint { get; set; }
        /// <summary>
        ///     This is the unsigned version of Uri.
        /// </summary>
        System.Uri UnsignedUri { get; }
        /// <summary>
        ///     This is the action that needs to be taken in this request. The values are action dependant.
        ///     The group name's case needs to match with the definition's case.
        /// </summary>
        int Action { get; set; }
        /// <summary>
        ///     The extra headers that will added when creating the request.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>>? Headers { get; set; }
    }
}
