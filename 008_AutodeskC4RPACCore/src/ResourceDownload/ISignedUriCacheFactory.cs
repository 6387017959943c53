using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    /// <summary>
    /// Factory for signed URI cache.
    /// </summary>
    public interface ISignedUriCacheFactory
    {
        /// <summary>
        /// Creates SignedURI Cache.
        /// </summary>
        /// <param name="resources">Indexes of resources.</param>
        /// <param name="accessToken">Model data access token.</param>
        /// <returns>Signed URI cache.</returns>
        ISignedUriCache CreateSignedUriCache(List<ModelDataResourceInfo> resources, ModelDataAccessToken accessToken);
    }
}
