using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.Dorvanex.Configuration;
using Autodesk.Revit.Config.Client;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Cloud config wrapper interface. This interface helps to stub external client.
    /// </summary>
    public interface ICloudConfigClient : IDisposable
    {
        /// <summary>
        /// Initialize object.
        /// </summary>
        /// <param name="clientSettingsUri">Client settings uri.</param>
        void Init(Uri clientSettingsUri);

        /// <summary>
        /// Refreshes cloud configuration settings asyncronously.
        /// </summary>
        /// <exception cref="InvalidOperationException">If Init wasn't called before Refresh.</exception>
        /// <returns>Task object.</returns>
        Task RefreshAsync();

        /// <summary>
        /// Returns gateway service endpoint.
        /// </summary>
        /// <param name="geoRegion">Geo region.</param>
        /// <returns>Endpoint element or null if region is not supported.</returns>
        /// <exception cref="InvalidOperationException">If Init was not called before.</exception>
        EndpointElement GetGatewayServiceEndpoint(string geoRegion);

        /// <summary>
        /// Returns model service endpoint.
        /// </summary>
        /// <param name="geoRegion">Geo region.</param>
        /// <returns>Endpoint element or null if region is not supported.</returns>
        EndpointElement GetModelServiceEndpoint(string geoRegion);

        /// <summary>
        /// Returns data storage provider name.
        /// </summary>
        /// <param name="geoRegion">Geo region</param>
        /// <returns>Name of data storage provider.</returns>
        /// <exception cref="InvalidOperationException">If Init was not called before.</exception>
        string GetDataStorageProviderName(string geoRegion);

        /// <summary>
        /// Returns pubnub notification server url.
        /// </summary>
        /// <returns>Pubnub notification server url.</returns>
        /// <exception cref="InvalidOperationException">If Init method wasn't executed.</exception>
        string GetPubnubOrigin();

        /// <summary>
        /// Returns PAC settings.
        /// </summary>
        /// <returns>PAC settings.</returns>
        /// <exception cref="InvalidOperationException">If Init method wasn't executed.</exception>
        Dictionary<string, object> GetPacSettings();

        /// <summary>
        /// Returns PAC settings.
        /// </summary>
        /// <returns>PAC settings.</returns>
        /// <exception cref="InvalidOperationException">If Init method wasn't executed.</exception>
        Dictionary<string, object> GetPacHelp();

        /// <summary>
        /// Returns revit configuration.
        /// </summary>
        /// <returns>Revit configuration.</returns>
        /// <exception cref="InvalidOperationException">If Init method wasn't executed.</exception>
        RevitConfiguration GetConfiguration();
    }
}
