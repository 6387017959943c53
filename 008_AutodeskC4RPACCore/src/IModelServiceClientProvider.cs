using System;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Provides geo region based model service client.
    /// </summary>
    public interface IModelServiceClientProvider
    {
        /// <summary>
        /// Builds buffered client proxy.
        /// </summary>
        /// <param name="region">Geo region.</param>
        /// <returns>Model service client proxy or null if region is not supported.</returns>
        /// <exception cref="InvalidOperationException">If cloud config wasn't initialized.</exception>
        IClientProxy<IModelService> BuildBufferedClientProxy(string region);

        /// <summary>
        /// Builds streamed client proxy.
        /// </summary>
        /// <param name="region">Geo region.</param>
        /// <returns>Model service client proxy or null if region is not supported.</returns>
        /// <exception cref="InvalidOperationException">If cloud config wasn't initialized.</exception>
        IClientProxy<IModelService> BuildStreamedClientProxy(string region);
    }
}
