using Autodesk.RevitServer.Storage;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    /// <summary>
    /// Data storage provider is responsible for getting data storage provider by name.
    /// </summary>
    public interface IDataStorageProvider
    {
        /// <summary>
        /// Returns data storage provider by name.
        /// </summary>
        /// <param name="providerName">Provider name.</param>
        /// <returns>Data storage provider instance.</returns>
        IDataStorage GetStorageProvider(string providerName);
    }
}
