/*
 * Indexes downloaded files under the root cache path, laid out as model/episode/resource, in an
 * in-memory cache whose key and value are both the file path. Each entry has a sliding expiry and
 * a removal callback that deletes the file and prunes emptied episode and model folders. Init must
 * run first: it ensures the breadcrumb file exists, deletes GUID-named model folders the
 * breadcrumb does not track, then walks the disk and re-registers the files that remain. Every
 * filesystem monitor event recomputes the folder size, pushes it to the UI once
 * SetupCommunicationWithUI has supplied an outgoing event manager, and deletes whole model folders
 * while the size exceeds the limit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using Autodesk.C4R.PAC.Core.FilesystemUtils;
using Autodesk.C4R.PAC.Core.HelpingSystem;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.Extensions;
using Autodesk.Dorvanex.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using RevitAccelerator.UiInterop.Events.Core;
using RevitAccelerator.UiInterop.Eventing;

namespace Autodesk.C4R.PAC.Core
{
    public class PacCacheManager : ICacheManager
    {
        private readonly ISettingsManager _settingsManager;
        private readonly IFileSystem _fileSystem;
        private readonly IFilesystemEventsMonitor _filesystemEventsMonitor;
        private readonly IDiskCacheSpaceCalculator _diskCacheSpaceCalculator;
        private readonly ILog _logger;
        private readonly IBreadCrumbManager _breadCrumb;
        /// <summary>
        /// Keyed by full file path; each entry carries ItemFromCacheRemoved as its removal
        /// callback, which deletes the file on disk.
        /// </summary>
        private readonly IMemoryCache _internalCache;

        private bool _disposed = false;

        /// <summary>
        /// Null until SetupCommunicationWithUI runs; while it is null,
        /// SendPacCacheViewSettingsEvent sends nothing.
        /// </summary>
        private IPacEventManager _coreToUiEventManager;

        /// <summary>
        /// Raised with the model folder name after DeleteModelFolder or DeleteModelDirectory
        /// removes a model folder from disk.
        /// </summary>
        public event EventHandler<string> OnRemoveModelEventHandler;

        internal static readonly object VersionFileLock = new object();

        public PacCacheManager(ILog logger,
                               IFilesystemEventsMonitor fileSystemEventsMonitor,
                               ISettingsManager settingsManager,
                               IFileSystem fileSystem,
                               IDiskCacheSpaceCalculator diskCacheSpaceCalculator,
                               IBreadCrumbManager breadCrumb,
                               IMemoryCacheFactory cacheFactory)
        {
            Check.IsNotNull(cacheFactory, nameof(cacheFactory));

            _settingsManager = settingsManager;
            _fileSystem = fileSystem;
            _logger = logger;
            _breadCrumb = breadCrumb;

            // This is a process-wide .NET setting: HTTP requests made through ServicePointManager
            // stop sending the Expect: 100-continue header, so request bodies go out without first
            // waiting for a 100 Continue reply.
            ServicePointManager.Expect100Continue = false;

            // These settings are handed to the cache factory by name; the polling interval uses
            // hh:mm:ss form, here one hour.
            NameValueCollection cacheConfig = new NameValueCollection()
            {
                { "CacheMemoryLimit", "0" },
                { "PhysicalMemoryLimitPercentage", "0" },
                { "PollingInterval", "01:00:00" }
            };

            _internalCache = cacheFactory.Create(@"PacCache", cacheConfig);
            _filesystemEventsMonitor = fileSystemEventsMonitor;
            // Every monitor event, whatever its kind, runs the full size recalculation, UI update
            // and trim in HandleFileSystemEvent.
            _filesystemEventsMonitor.FileSystemEventOccurred += (sender, args) => HandleFileSystemEvent();
            _diskCacheSpaceCalculator = diskCacheSpaceCalculator;
            _fileSystem = fileSystem;
        }

        public void Init()
        {
            //Proactively create the breadcrumb file, to prepare for when the UI might need to read from it
            if (!_breadCrumb.TryRead(out _))
            {
                try
                {
                    // An empty queue is written only when reading fails; a write failure is only
                    // logged and startup continues.
                    _breadCrumb.Write(new Queue<ActivityInfo>());
                }
                catch (Exception e)
                {
                    _logger.Error("Unable to create an activiti.json file: " + e.Message);
                }
            }

            // Order matters: untracked folders are deleted before PrimeCache runs, so their files
            // are never registered and deleting them needs no cache removal.
            CleanupUntrackedModels();
            PrimeCache(_settingsManager.RootCachePath);
            _logger.Info("Cache initialized.");
            _logger.Info($"Cache settings. CacheLimit: {_settingsManager.DiskCacheLimitGB} GB, " +
                         $"TrimFreqeuncy: {_settingsManager.TrimFrequencySec}, " +
                         $"QueueDepth: {_settingsManager.QueueDepth}, " +
                         $"RevisionFetchLimit: {_settingsManager.RevisionFetchLimit}, " +
                         $"PollFrequency: {_settingsManager.PollFrequencySec}");
        }

        /// <summary>
        /// Moves an already downloaded file into its cache path and registers it. Returns false on
        /// null arguments or any failure, and in that case tries to delete whatever ended up at the
        /// target.
        /// </summary>
        public bool MoveExisting(string cachePathKey, string existingFile)
        {
            if (cachePathKey == null || existingFile == null) return false;

            try
            {
                // The parent folder (the episode folder for a model/episode/resource key) is
                // created first because File.Move does not create missing directories.
                if (!_fileSystem.Directory.Exists(_fileSystem.DirectoryInfo.New(cachePathKey).Parent.FullName))
                {
                    _fileSystem.Directory.CreateDirectory(_fileSystem.DirectoryInfo.New(cachePathKey).Parent.FullName);
                }

                _fileSystem.File.Move(existingFile, cachePathKey);
                // AddItem does nothing if the key is already cached and the file is present on
                // disk.
                AddItem(cachePathKey);

                return true;
            }
            catch (Exception e)
            {
                _logger.Warn(e);

                // if the move fails and the file exists, delete the canceled cache file
                if (_fileSystem.File.Exists(cachePathKey))
                {
                    try
                    {
                        _fileSystem.File.Delete(cachePathKey);
                    }
                    catch (Exception exception)
                    {
                        _logger.Error(exception);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Registers a path with a sliding expiry and skips keys that are already cached with the
        /// file present. Without a touch time, the expiry is the configured TTL in full.
        /// </summary>
        public void AddItem(string cachePathKey, DateTime? activityTouchTime = null)
        {
            if (Contains(cachePathKey))
            {
                return;
            }

            TimeSpan cacheExpireTime = TimeSpan.FromHours(_settingsManager.CacheItemTTLHours);

            if (activityTouchTime != null)
            {
                var timeSpentInCache = DateTime.UtcNow - activityTouchTime.Value;
                var timeToKeepInCache = cacheExpireTime.Subtract(timeSpentInCache);
                var maxTimeToKeepInCache = TimeSpan.FromHours(24d);
                // The remaining TTL is raised to at least 24 hours. With a 72-hour TTL and a touch
                // 10 hours ago, 62 hours remain and are used; for a touch 60 hours ago, 12 hours
                // remain and 24 hours are used instead.
                cacheExpireTime = TimeSpan.Compare(maxTimeToKeepInCache, timeToKeepInCache) == -1 ? timeToKeepInCache : maxTimeToKeepInCache;
            }

            var cacheItem = new CacheItem(cachePathKey)
            {
                Value = cachePathKey
            };

            _internalCache.Add(cacheItem, CreateEvictionPolicy(cacheExpireTime));
            // The monitor is told of the addition only after the entry exists.
            _filesystemEventsMonitor.FileAdded();
        }

        /// <summary>
        /// Returns a read-only stream the caller must dispose, or null on a null key, a miss or any
        /// error. A hit is judged by the cache index alone: if the file is gone, File.Open throws
        /// and the error path returns null.
        /// </summary>
        public Stream Get(string cachePathKey)
        {
            if (cachePathKey == null)
            {
                return null;
            }

            try
            {
                if (_internalCache.Contains(cachePathKey))
                {
                    _logger.Info("Cache hit. Key: " + cachePathKey);
                    // FileShare.Read lets other readers open the same file at the same time but
                    // blocks writers while the stream is open.
                    return _fileSystem.File.Open(cachePathKey, FileMode.Open, FileAccess.Read, FileShare.Read);
                }

                _logger.Info("Cache miss. Key: " + cachePathKey);
                return null;
            }
            catch (Exception e)
            {
                _logger.Warn("Cache encountered a problem retrieving a cached item. Key: " + cachePathKey, e);
                return null;
            }
        }

        public string Remove(string cachePathKey)
        {
            if (cachePathKey == null)
            {
                return null;
            }

            try
            {
                // The stored value is the path itself, as set by AddItem; the result is null when
                // the key is absent.
                return (string)_internalCache.Remove(cachePathKey);
            }
            catch (Exception e)
            {
                _logger.Warn("Cache could not remove item. Key: " + cachePathKey, e);
                return null;
            }
        }

        public bool Contains(string cachePathKey)
        {
            if (cachePathKey == null)
            {
                return false;
            }

            try
            {
                // True only when the index holds the key and the file still exists; any exception
                // counts as absent.
                return _internalCache.Contains(cachePathKey) && _fileSystem.File.Exists(cachePathKey);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Path.Combine drops earlier segments when a later one is rooted, so a rooted model,
        /// episode or resource replaces the root cache path.
        /// </summary>
        public string CreateCachePathKey(string model, string episode, string resource)
        {
            // The path the downloads are written to: model/episode/resource.
            return _fileSystem.Path.Combine(_settingsManager.RootCachePath, model, episode, resource);
        }

        /// <summary>
        /// Deletes whole model folders in list order until the requested byte count is covered and
        /// returns the sum of DeleteModelFolder results. Example: with 500 bytes requested, a
        /// 300-byte model leaves 200 and a 400-byte model leaves -200, so the loop stops.
        /// DeleteModelFolder returns -1 for a missing folder or an error, and that value goes into
        /// both totals.
        /// </summary>
        public long Trim(long spaceToTrimBytes, List<string> orderedModels)
        {
            Check.IsNotNull(orderedModels, "orderedModels");
            Check.IsNotNull(spaceToTrimBytes, "spaceToTrimBytes");

            long totalTrimmedBytes = 0L;
            try
            {
                _logger.Debug($"Start trimming. Space to cleanup {spaceToTrimBytes} bytes.");
                var enumerator = orderedModels.GetEnumerator();
                while (spaceToTrimBytes > 0 && enumerator.MoveNext())
                {
                    _logger.Debug("Trim Model " + enumerator.Current);
                    long trimmed = DeleteModelFolder(enumerator.Current, true, "Trim cache");
                    spaceToTrimBytes = spaceToTrimBytes - trimmed;
                    totalTrimmedBytes = totalTrimmedBytes + trimmed;
                }

                _logger.Debug($"Cache successfully trimmed. Totally trimmed {totalTrimmedBytes} bytes.");
            }
            catch (Exception e)
            {
                // Any exception ends trimming; the bytes already counted are still returned.
                _logger.Warn("Cache failed to trim.", e);
            }
            return totalTrimmedBytes;
        }

        public void RecalculateCacheFolderSize(out long cacheFolderSizeBytes, out long cacheLimitBytes)
        {
            // Counts every file under the root recursively, including the .log and .json files
            // that PrimeCache leaves out of the index.
            cacheFolderSizeBytes = _fileSystem.DirectoryInfo.New(_settingsManager.RootCachePath)
                .EnumerateFiles("*", SearchOption.AllDirectories)
                .Sum(x => x.Length);
            // The limit comes from the calculator and is given the current size.
            cacheLimitBytes = _diskCacheSpaceCalculator.GetAllocatedDiskCacheLimitBytes(cacheFolderSizeBytes);
        }

        public void IntendTrimming()
        {
            RecalculateCacheFolderSize(out var cacheFolderSizeBytes, out var cacheLimitBytes);
            IntendTrimming(cacheFolderSizeBytes, cacheLimitBytes);
        }

        /// <summary>
        /// Nothing happens unless the size exceeds the limit; for example, 12 GB used against a 10
        /// GB limit asks Trim for 2 GB.
        /// </summary>
        public void IntendTrimming(long cacheFolderSizeBytes, long cacheLimitBytes)
        {
            // Trimming is necessary if user storage threshold is exceeded.
            var spaceToTrimBytes = cacheFolderSizeBytes - cacheLimitBytes;

            if (spaceToTrimBytes > 0)
            {
                // Get list of open models
                var openedModels = new List<string>();
                if (_breadCrumb.TryRead(out var breadcrumb))
                {
                    // The candidates are the model GUIDs listed in the breadcrumb, in its queue
                    // order. If the breadcrumb can't be read, the list stays empty and Trim
                    // deletes nothing.
                    openedModels = breadcrumb.Select(m => m.ModelGuidAsString).ToList();
                }

                Trim(spaceToTrimBytes, openedModels);
            }
        }

        public void HandleFileSystemEvent()
        {
            // The size is computed once and shared, so the UI receives the size from before
            // trimming, and trimming runs afterwards.
            RecalculateCacheFolderSize(out var cacheFolderSizeBytes, out var cacheLimitBytes);
            SendPacCacheViewSettingsEvent(cacheFolderSizeBytes, cacheLimitBytes);
            IntendTrimming(cacheFolderSizeBytes, cacheLimitBytes);
        }

        public void SendPacCacheViewSettingsEvent()
        {
            RecalculateCacheFolderSize(out var cacheFolderSizeBytes, out var cacheLimitBytes);
            SendPacCacheViewSettingsEvent(cacheFolderSizeBytes, cacheLimitBytes);
        }

        public void SendPacCacheViewSettingsEvent(long cacheFolderSizeBytes, long cacheLimitBytes)
        {
            var pacCacheViewSettingsEvent = new PacCacheViewSettingsEvent()
            {
                RootCachePath = _settingsManager.RootCachePath,
                TotalStorageAvailableBytes = cacheLimitBytes,
                UsedSpaceBytes = cacheFolderSizeBytes,
                DiskCacheLimitGB = _settingsManager.DiskCacheLimitGB,
                DiskCacheLimitDefaultConfigGB = _settingsManager.DiskCacheLimitDefaultCloudConfigGB
            };

            _coreToUiEventManager?.Send(pacCacheViewSettingsEvent);
        }

        /// <summary>
        /// Deletes root/modelToDelete recursively and raises OnRemoveModelEventHandler. It returns
        /// the summed file size only when includeInternalCache is true; otherwise it returns -1
        /// even after a successful delete, the same value as for a missing folder or an error.
        /// </summary>
        public long DeleteModelFolder(string modelToDelete, bool includeInternalCache, string operation)
        {
            Check.IsNotNull(modelToDelete, "modelToDelete");
            Check.IsNotNull(operation, "operation");

            try
            {
                var modelDir = _fileSystem.Path.Combine(_settingsManager.RootCachePath, modelToDelete);
                var modelSize = -1L;

                if (!_fileSystem.Directory.Exists(modelDir))
                {
                    _logger.Debug(operation + ". Folder not found " + modelDir);
                    return -1;
                }

                if (includeInternalCache)
                {
                    // This lazy enumeration is walked twice: once for the size and once to drop
                    // each file's cache entry before the folder is deleted.
                    var filesInModelDir = _fileSystem.DirectoryInfo.New(modelDir)
                        .EnumerateFiles("*", SearchOption.AllDirectories);

                    modelSize = filesInModelDir.Sum(fi => fi.Length);

                    foreach (IFileInfo file in filesInModelDir)
                    {
                        _internalCache.Remove(file.FullName);
                    }
                }

                _logger.Info($"{operation} {modelToDelete} model at {modelDir}");
                if (_fileSystem.Directory.Exists(modelDir)) // check to prevent multiple deletion
                {
                    _fileSystem.Directory.Delete(modelDir, recursive: true);
                    OnRemoveModelEventHandler?.Invoke(this, modelToDelete);
                }

                return modelSize;
            }
            catch (Exception e)
            {
                _logger.Error($"{operation}. Unable to delete model {modelToDelete} : {e.Message}");
            }

            return -1;
        }
        
        public bool ModelMetadataFilesExist(string modelId)
        {
            string versionFile = modelId + ".ver";
            string resolutionFile = modelId + ".res";

            // Both metadata files sit directly in the model folder, not in an episode folder, and
            // both must exist for a true result.
            string versionPath = _fileSystem.Path.Combine(_settingsManager.RootCachePath, modelId, versionFile);
            string resolutionPath = _fileSystem.Path.Combine(_settingsManager.RootCachePath, modelId, resolutionFile);

            return _fileSystem.File.Exists(versionPath) && _fileSystem.File.Exists(resolutionPath);
        }

        //Models whose weak reference was deleted (aka trimmed) have no version or resolution files inside the model folder
        public bool ModelWasTrimmed(string modelId)
        {
            return !ModelMetadataFilesExist(modelId);
        }

        /// <summary>
        /// Deletes top-level folders whose names parse as GUIDs and are absent from the breadcrumb.
        /// Folders with other names are never touched, and an unreadable breadcrumb aborts without
        /// deleting anything.
        /// </summary>
        internal void CleanupUntrackedModels()
        {
            try
            {
                _logger.Info("Start cleanup untracked models");

                // Get all tracked models

                if (!_breadCrumb.TryRead(out var breadcrumb))
                {
                    _logger.Warn($"Failed to read breadcrumb in CleanupUntrackedModel");
                    return;
                }

                // Both sides are lower-cased with the invariant culture, so the letter case of a
                // GUID does not affect matching.
                var trackedModels = new HashSet<string>(breadcrumb.Select(act => act.ModelGuidAsString.ToLower(System.Globalization.CultureInfo.InvariantCulture)));

                // Scan the existing model directories and compare

                var modelDirsToCleanup = _fileSystem
                    .Directory.GetDirectories(_settingsManager.RootCachePath)
                    .Select(d => _fileSystem.DirectoryInfo.New(d).Name.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                    .Where(d => Guid.TryParse(d, out _))
                    .Where(model => !trackedModels.Contains(model))
                    .ToList();

                _logger.Info(string.Format($"Untracked models to cleanup count: { modelDirsToCleanup.Count }"));

                foreach (var unusedModel in modelDirsToCleanup)
                {
                    // includeInternalCache is false because, when called from Init, no files have
                    // been registered yet.
                    DeleteModelFolder(unusedModel, false, "Delete untracked");
                }

                _logger.Info("All untracked models were cleaned up");
            }
            catch (Exception e)
            {
                _logger.Error("Unable to cleanup untracked models: " + e.Message);
            }
        }


        /// <summary>
        /// Walks the tree depth-first; the breadcrumb is read once at the top and passed down so
        /// the recursion does not reread it.
        /// </summary>
        private void PrimeCache(string directory, Queue<ActivityInfo> breadcrumbQueue = null)
        {
            if (breadcrumbQueue == null)
            {
                _breadCrumb.TryRead(out breadcrumbQueue);
            }

            // first process subdirectories
            foreach (string subdirectory in _fileSystem.Directory.GetDirectories(directory))
            {
                PrimeCache(subdirectory, breadcrumbQueue);
            }

            // then process the files in the directory by examining date created/date touched,
            // and merging with the cache metadata
            string[] files = _fileSystem.Directory.GetFiles(directory);

            // if a model directory is empty, clean it up
            if (files.Length == 0)
            {
                // Subfolders were processed first, so children emptied there are already gone. A
                // folder with no files is offered for deletion as an episode folder and its parent
                // as a model folder, and each helper deletes only when its PacCache naming and
                // emptiness checks pass.
                DeleteVersionDirectory(_fileSystem.DirectoryInfo.New(directory));
                DeleteModelDirectory(_fileSystem.DirectoryInfo.New(directory).Parent);
                return;
            }

            foreach (string file in files)
            {
                // delete tmp files, don't cache log or json files.
                string extension = _fileSystem.Path.GetExtension(file);

                // Extension checks are case-sensitive, so ".TMP" or ".LOG" files are registered
                // like any other file.
                if (extension == ".tmp")
                {
                    try
                    {
                        _fileSystem.File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }

                    continue;
                }

                if (extension == ".log" || extension == ".json")
                {
                    continue;
                }

                // .ver and .res files are registered too, using the touch time of their model.
                DateTime? activityTouchTime = GetActivityTouchTimeByStreamFile(file, breadcrumbQueue);
                AddItem(file, activityTouchTime);
            }
        }

        /// <summary>
        /// Runs for every removal, explicit or by expiry: it deletes the file, reports the deletion
        /// to the monitor, then prunes the episode and model folders if they are now empty. File
        /// deletion errors are swallowed and the pruning still runs.
        /// </summary>
        private void ItemFromCacheRemoved(CacheEntryRemovedArguments arguments)
        {
            try
            {
                _fileSystem.File.Delete(arguments.CacheItem.Key);
                _filesystemEventsMonitor.FileDeleted();
                _logger.Debug(
                    $"Cache item removed. Reason: {arguments.RemovedReason}, Key: {arguments.CacheItem.Key}, Value: {arguments.CacheItem.Value}");
            }
            catch (Exception)
            {}

            // A key is model/episode/resource, so Parent is the episode folder and Parent.Parent
            // the model folder. The episode folder must go first for the model folder to become
            // empty.
            DeleteVersionDirectory(_fileSystem.DirectoryInfo.New(arguments.CacheItem.Key).Parent);
            DeleteModelDirectory(_fileSystem.DirectoryInfo.New(arguments.CacheItem.Key).Parent.Parent);
        }

        /// <summary>
        /// With sliding expiration, the timer restarts on each access through the cache, so an item
        /// expires only after expireTime passes without use.
        /// </summary>
        private CacheItemPolicy CreateEvictionPolicy(TimeSpan expireTime)
        {
            return new CacheItemPolicy()
            {
                SlidingExpiration = expireTime,
                RemovedCallback = ItemFromCacheRemoved
            };
        }

        /// <summary>
        /// Deletes recursively, and only a folder two levels below one named exactly PacCache that
        /// holds no files directly; any subfolders inside it go with it. A missing parent or an IO
        /// error is logged as a warning.
        /// </summary>
        private void DeleteVersionDirectory(IDirectoryInfo directoryInfo)
        {
            try
            {
                // structure is model/episode
                if (directoryInfo.Parent.Parent.Name == "PacCache"
                    && directoryInfo.GetFiles().Length == 0)
                {
                    directoryInfo.Delete(recursive: true);
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e);
            }
        }
        
        /// <summary>
        /// Deletes only a folder directly under one named exactly PacCache that has no files or
        /// subfolders, then raises OnRemoveModelEventHandler with its name.
        /// </summary>
        internal void DeleteModelDirectory(IDirectoryInfo directoryInfo)
        {
            try
            {
                // structure is model
                if (directoryInfo.Parent.Name == "PacCache" && !directoryInfo.EnumerateFileSystemInfos().Any())
                {
                    directoryInfo.Delete();
                    OnRemoveModelEventHandler?.Invoke(this, directoryInfo.Name);
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e);
            }
        }

        internal DateTime? GetActivityTouchTimeByStreamFile(string streamFileName, Queue<ActivityInfo> breadcrumbQueue)
        {
            try
            {
                var fileInfo = _fileSystem.FileInfo.New(streamFileName);

                var verFile = string.Compare(fileInfo.Extension, ".ver", true) == 0;
                var resFile = string.Compare(fileInfo.Extension, ".res", true) == 0;
                // For root/<model>/<episode>/<resource>, the directory is the episode, so its
                // parent's name is the model; for root/<model>/<model>.ver, the directory itself
                // is the model.
                var modelGuid = verFile || resFile ? fileInfo.Directory.Name : fileInfo.Directory.Parent.Name;

                // Matching is case-sensitive and takes the first entry in queue order. A null
                // queue or no match gives null, and AddItem then uses the full TTL.
                return breadcrumbQueue?.FirstOrDefault(a => a.ModelGuidAsString == modelGuid)?.TimeStamp;
            }
            catch
            {
                return null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Releases the cache and the monitor only on the first call with disposing true. _disposed
        /// is also set by a call with false, and that blocks later cleanup.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!this._disposed && disposing)
            {
                _internalCache?.Dispose();
                _filesystemEventsMonitor?.Dispose();
            }

            this._disposed = true;
        }

        /// <summary>
        /// Stores the outgoing manager for SendPacCacheViewSettingsEvent and registers four
        /// handlers on the incoming manager; only the incoming manager is null-checked.
        /// </summary>
        public void SetupCommunicationWithUI(IPacEventManager uiToCoreEventManager, IPacEventManager coreToUiEventManager,  IHelpLinksProvider helpLinksProvider)
        {
            Check.IsNotNull(uiToCoreEventManager, nameof(uiToCoreEventManager));
            _coreToUiEventManager = coreToUiEventManager;
            uiToCoreEventManager.Register(new Core.PacEventsHandling.PacEventHandlers.SetDiskCacheLimitEventHandler(_coreToUiEventManager, this, _settingsManager));
            uiToCoreEventManager.Register(new Core.PacEventsHandling.PacEventHandlers.SetDefaultDiskCacheLimitEventHandler(_coreToUiEventManager, this, _settingsManager));
            uiToCoreEventManager.Register(new Core.PacEventsHandling.PacEventHandlers.ViewSettingsEventHandler(this));
            uiToCoreEventManager.Register(new Core.PacEventsHandling.PacEventHandlers.GetHelpItemUrlsEventHandler(_coreToUiEventManager, helpLinksProvider));
        }
    }

}
