using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Dorvanex;
using Autodesk.C4R.PAC.Core.HelpingSystem;
using RevitAccelerator.UiInterop.Eventing;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Manages PAC and Qfile operations on disk.
    /// </summary>
    public interface ICacheManager : IDisposable
    {
        /// <summary>
        /// Raised with a model-related string when a model is removed. Subscribers should not
        /// assume any particular string format.
        /// </summary>
        event EventHandler<string> OnRemoveModelEventHandler; 

        /// <summary>
        /// Initialize memontum cache, creates all management data structures, and cache directory. This method needs to be 
        /// executed in order to use any other method.
        /// </summary>
        void Init();

        /// <summary>
        /// Moves existing file to the cache	.
        /// </summary>
        /// <param name="cachePathKey">The cached path</param>
        /// <param name="existingFile">The existing file.</param>
        /// <returns></returns>
        bool MoveExisting(string cachePathKey, string existingFile);

        /// <summary>
        /// Adds the specified cachePathKey (path where cache item will be stored under root cache directory)
        /// to memontum.
        /// 
        /// It needs to be called in order to manage memontum cache items. If item is not added cache manager wont know 
        /// that is in cache and will not manage it. Usually it means that managed cache is always added.
        /// </summary>
        /// <param name="cachePathKey">Path key where cache item will be stored under root cache directory.</param>
        /// <param name="activityTouchTime">The activity touch date-time for which to Add the cache item (optional defaults to UTC now)</param>
        void AddItem(string cachePathKey, DateTime? activityTouchTime = null);

        /// <summary>
        /// Gets a cached item.
        /// </summary>
        /// <param name="cachePathKey">Key of the cached item to retrieve</param>
        /// <returns>A Stream if the item exists or null otherwise</returns>
        Stream Get(string cachePathKey);

        /// <summary>
        /// Removes item from memontum.
        /// </summary>
        /// <param name="cachePathKey">Key of the item to be removed from the cache</param>
        string Remove(string cachePathKey);

        /// <summary>
        /// Checks whether memontum contains item.
        /// </summary>
        /// <param name="cachePathKey">Cache path key for which to check item.</param>
        /// <returns>True if item is in memontum cache.</returns>
        bool Contains(string cachePathKey);

        /// <summary>
        /// Trims a chunk of data from cache. Disables fetching new data due to mess with reading timestamp.
        /// </summary>
        /// <param name="spaceToTrimBytes">Disk space in bytes to trim.</param>
        /// <param name="orderedModels"> List of models in order for which we should trim the cache first</param>
        /// <returns>Size of cash folder after trim.</returns>
        long Trim(long spaceToTrimBytes, List<string> orderedModels);

        /// <summary>
        /// Recalculates cache size 
        /// </summary>
        /// <param name="cacheFolderSizeBytes">Size in bytes</param>
        /// <param name="cacheLimitBytes">Cache limit in bytes</param>
        void RecalculateCacheFolderSize(out long cacheFolderSizeBytes, out long cacheLimitBytes);

        /// <summary>
        /// If repeated calls to IntendTrimming or IntendTrimming(cacheFolderSizeBytes, cacheLimitBytes)
        /// happen too often, only the first one will be considered. 
        /// </summary>
        void IntendTrimming();

        /// <summary>
        /// If repeated calls to IntendTrimming or IntendTrimming(cacheFolderSizeBytes, cacheLimitBytes)
        /// happen too often, only the first one will be considered. 
        /// </summary>
        /// <param name="cacheFolderSizeBytes">Already known cache folder size in bytes</param>
        /// <param name="cacheLimitBytes">Already known current cache limit in bytes</param>
        void IntendTrimming(long cacheFolderSizeBytes, long cacheLimitBytes);

        /// <summary>
        /// Sends current min and max cache settings to front-end (Local view)
        /// </summary>
        void SendPacCacheViewSettingsEvent();

        /// <summary>
        /// Sends current min and max cache settings to front-end (Local view)
        /// </summary>
        /// <param name="cacheFolderSizeBytes">Cache Folder Size Bytes</param>
        /// <param name="cacheLimitBytes">Cache Limit Bytes</param>
        void SendPacCacheViewSettingsEvent(long cacheFolderSizeBytes, long cacheLimitBytes);

        /// <summary>
        /// Combines model, episode and resource into the key used by AddItem, Get, Remove and
        /// Contains. Keys must be built the same way everywhere, or lookups miss.
        /// </summary>
        string CreateCachePathKey(string model, string episode, string resource);

        /// <summary>
        /// Wires the UI-to-core and core-to-UI event managers plus help links. The cache manager
        /// uses these to send settings events to the front end.
        /// </summary>
        void SetupCommunicationWithUI(IPacEventManager uiToCoreEventManager, IPacEventManager coreToUiEventManager, IHelpLinksProvider helpLinksProvider);
        /// <summary>
        /// Returns a long, presumably the bytes freed. includeInternalCache controls whether
        /// internal cache data is deleted along with the model folder.
        /// </summary>
        long DeleteModelFolder(string modelToDelete, bool includeInternalCache, string operation);
        /// <summary>
        /// Checks on disk whether the model's metadata files are present.
        /// </summary>
        bool ModelMetadataFilesExist(string modelId);
        /// <summary>
        /// Reports whether Trim has removed data for this model, so callers can tell when a refetch
        /// may be needed.
        /// </summary>
        bool ModelWasTrimmed(string modelId);
    }
}
