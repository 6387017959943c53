using Autodesk.Dorvanex.Configuration;
using Autodesk.C4R.PAC.Core.Settings.Extensions;
using Autodesk.Revit.Config.Client;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core
{
	/// <summary>
	/// Class that handles the access for the configureation settings and end point. 
	/// </summary>
	public class CloudConfigClient : ICloudConfigClient, IDisposable
	{
		/// <summary>
		/// const string for model service.
		/// </summary>
		internal static readonly string ModelServiceName = "model";
		/// <summary>
		/// const storing for gateway service.
		/// </summary>
		internal static readonly string GatewayServiceName = "gateway";

		/// <summary>
		/// const storing for s3 region.
		/// </summary>
		internal static readonly string S3BucketRegionKey = "Region";

		/// <summary>
		/// A logger to use
		/// </summary>
		private static readonly LocalLogger JLogger = new LocalLogger();

		/// <summary>
		/// Read/Write lock for accessing shared data.
		/// </summary>
		private static object syncRoot2 = new Object();

		private Uri _pacConfigClientSettingsUri;
		/// <summary>
		/// Volatile so a reader on another thread sees the wrapper swapped in by RefreshAsync
		/// without taking the lock; reads outside RefreshAsync never lock.
		/// </summary>
		private volatile RevitCloudClientSettingsWrapper _rvtCloudSettingsWrapper;

		/// <summary>
		/// Wrappers replaced by RefreshAsync; kept alive for readers still holding them and
		/// released when this client is disposed.
		/// </summary>
		private readonly List<RevitCloudClientSettingsWrapper> _retiredWrappers = new List<RevitCloudClientSettingsWrapper>();

		/// <summary>
		/// Initializes the client to store configuration settings.
		/// </summary>
		/// <param name="clientSettingsUri">uri for service client to accessor settings.</param>
		/// <remarks>If a value is not given then the settings will be read from a configuration file on disk.</remarks>
		public void Init(Uri clientSettingsUri)
		{
			// Kept so RefreshAsync rebuilds the same kind of accessor; null means the on-disk file
			// is used.
			_pacConfigClientSettingsUri = clientSettingsUri;
			// If no uri is given then read settings from the configuration file on disk.
			// Otherwise read settings from the services endpoint.
			_rvtCloudSettingsWrapper = _pacConfigClientSettingsUri == null ?
					new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsFileAccessor(JLogger)) :
					new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsServiceAccessor(JLogger, _pacConfigClientSettingsUri));

            // Loads the configuration eagerly and blocks until done, so the first getter call does
            // not pay for the fetch; ConfigureAwait(false) keeps the blocking wait from
            // deadlocking on a captured UI synchronization context.
            _rvtCloudSettingsWrapper.GetRevitConfigurationAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets model service end point url and version.
        /// </summary>
        /// <param name="geoRegion"></param>
        /// <returns></returns>
        public EndpointElement GetModelServiceEndpoint(string geoRegion)
        {
            // Blocks the calling thread until the lookup completes; every public getter below
            // follows the same sync-over-async pattern and assumes Init has already run.
            return _rvtCloudSettingsWrapper.GetServiceEndpointAsync(geoRegion, ModelServiceName).ConfigureAwait(false).GetAwaiter().GetResult().ToBcgEndpointElement();
        }

        /// <summary>
        /// Gets gateway service end point url and versioo using geo region.
        /// </summary>
        /// <returns></returns>
        public EndpointElement GetGatewayServiceEndpoint(string geoRegion)
        {
            return _rvtCloudSettingsWrapper.GetServiceEndpointAsync(geoRegion, GatewayServiceName).ConfigureAwait(false).GetAwaiter().GetResult().ToBcgEndpointElement();
        }

        /// <summary>
        /// Gets s3 storage key with geo region.
        /// </summary>
        /// <param name="geoRegion"></param>
        /// <returns></returns>
        public string GetDataStorageProviderName(string geoRegion)
        {
            return _rvtCloudSettingsWrapper.GetDataStorageProviderNameAsync(geoRegion).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Get the parsed revit configuration object.
        /// </summary>
        /// <returns></returns>
        public RevitConfiguration GetConfiguration()
        {
            // Reads through whichever wrapper is current, so after a successful refresh this
            // returns the newly acquired configuration.
            return _rvtCloudSettingsWrapper.GetRevitConfigurationAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets the Pubnub Origin
        /// </summary>
        /// <returns></returns>
        public string GetPubnubOrigin()
        {
            return GetConfiguration().GetPubNubOrigin();
        }

        /// <summary>
        /// Gets the Pac Settings.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> GetPacSettings()
        {
            return GetConfiguration().GetRevitAcceleratorSettings();
        }

        /// <summary>
        /// Gets the Pac Help.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> GetPacHelp()
        {
            return GetConfiguration().GetRevitAcceleratorHelp();
        }

        /// <summary>
        /// Re-evaluates the revit config. This should be used when we are subscribed to pubnub
        /// in the PAC and we receive a 'Settings Change' notification for PAC.
        /// </summary>
        /// <returns></returns>
        public async Task RefreshAsync()
        {
            // A fresh wrapper is built and loaded before anything is swapped, so readers keep
            // using the current wrapper while the new configuration is fetched; the accessor
            // choice mirrors Init, file when the uri is null, service otherwise.
            var tmpWrapper = _pacConfigClientSettingsUri == null ?
					new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsFileAccessor(JLogger)) :
					new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsServiceAccessor(JLogger, _pacConfigClientSettingsUri));

            await tmpWrapper.GetRevitConfigurationAsync().ConfigureAwait(false);

            // If requested with a valid URI and we cannot acquire a revit configuration, we have
            // lost connectivity to remote configuration; Keep to cached/initial values for integrity.
            if (tmpWrapper.AcquiredRevitConfiguration())
            {
                // In the event that we switch settings uris, we MAY need a lock here to protect against
                // undeterministic cache access
                lock (syncRoot2)
                {
                    // The old wrapper is retired rather than disposed, so a reader that fetched
                    // the old reference just before the swap can still use it safely.
                    if (_rvtCloudSettingsWrapper != null)
                        _retiredWrappers.Add(_rvtCloudSettingsWrapper);
                    _rvtCloudSettingsWrapper = tmpWrapper;
                }
            }
            else
            {
                // The failed wrapper is never published, so it is disposed here to release what
                // its accessor holds.
                tmpWrapper.Dispose();
            }
        }

        protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					// Only the managed wrapper is released; there are no unmanaged resources, so
					// the disposing=false path just marks the object disposed.
					_rvtCloudSettingsWrapper?.Dispose();
					lock (syncRoot2)
					{
						foreach (var retired in _retiredWrappers)
							retired.Dispose();
						_retiredWrappers.Clear();
					}
				}

				_disposedValue = true;
			}
		}

		#region IDisposable Support
		private bool _disposedValue = false;

		public void Dispose()
		{
			Dispose(true);
			// Kept so a derived class adding a finalizer does not run cleanup twice.
			GC.SuppressFinalize(this);
		}
		#endregion
	}

	/// <summary>
	/// A wrapper class around the BCG Execution context logger for revit config client logging. 
	/// </summary>
	internal class LocalLogger : ILogger
	{
		public void LogMessage(string message)
		{
			// Resolves the logger from the application context on every call rather than caching
			// it, so the context must be set up before any message is logged.
			Dorvanex.ApplicationServices.Context.GetLogger().Info(message);
		}
	}
}
