using System;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    /// <summary>
    /// SignedURI cache.
    /// </summary>
    public interface ISignedUriCache
    {
        /// <summary>
        /// Returns signed URI by model resource info.
        /// </summary>
        /// <param name="resource">Resource info.</param>
        /// <param name="sessionToken">Session token.</param>
        /// <returns>Signed uri.</returns>
        Uri GetResourceUri(ModelDataResourceInfo resource, ServiceModelSessionToken sessionToken);

        /// <summary>
        /// Removes resource from cache.
        /// </summary>
        /// <param name="resource">Resource to remove.</param>
        void RemoveResource(ModelDataResourceInfo resource);

        /// <summary>
        /// Refreshes cache.
        /// </summary>
        /// <param name="sessionToken">Session token.</param>
        /// <param name="resourceToForceUpdate">Resource to update (optional).</param>
        void RefreshCache(ServiceModelSessionToken sessionToken, ModelDataResourceInfo resourceToForceUpdate = null);
    }
}
