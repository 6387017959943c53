/*
 * TryRead and Write share a static lock, so all instances in the process serialise their file
 * access and a read never overlaps another instance's Write. Reads swallow failures and report
 * them through the return value, while Write lets file system exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.Dorvanex.Diagnostics;
using Newtonsoft.Json;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// The breadcrumb: the recent activities as a JSON array in activity.json under the cache root,
    /// oldest first.
    /// </summary>
    public class BreadCrumbManager : IBreadCrumbManager
    {
        public const string FileName = "activity.json";

        /// <summary>
        /// Static, so instances pointing at the same cache root still take turns on the one file.
        /// </summary>
        private static readonly object FileLock = new object();
        private readonly ISettingsManager _settingsManager;
        private readonly IFileSystem _fileSystem;
        private readonly ILog _logger;

        public BreadCrumbManager(ISettingsManager settingsManager, IFileSystem fileSystem, ILog logger)
        {
            _settingsManager = settingsManager;
            _fileSystem = fileSystem;
            _logger = logger;
        }

        /// <summary>
        /// Recomputed on each use, so a changed RootCachePath applies from the next read or write.
        /// </summary>
        private string FilePath => _fileSystem.Path.Combine(_settingsManager.RootCachePath, FileName);

        /// <summary>
        /// An empty queue and false when the file is missing or can't be read.
        /// </summary>
        public bool TryRead(out Queue<ActivityInfo> persistedActivities)
        {
            persistedActivities = new Queue<ActivityInfo>();
            try
            {
                lock (FileLock)
                {
                    if (!_fileSystem.File.Exists(FilePath))
                    {
                        return false;
                    }
                    // A file holding JSON null deserialises to null; that falls back to the empty
                    // queue and still returns true.
                    persistedActivities = JsonConvert.DeserializeObject<Queue<ActivityInfo>>(_fileSystem.File.ReadAllText(FilePath)) ?? persistedActivities;
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Unable to read the breadcrumb " + FilePath, e);
                return false;
            }
        }

        public void Write(Queue<ActivityInfo> persistedActivities)
        {
            lock (FileLock)
            {
                // Makes the cache root when it is missing and does nothing when it exists, so the
                // first write also works.
                _fileSystem.Directory.CreateDirectory(_settingsManager.RootCachePath);
                _fileSystem.File.WriteAllText(FilePath, JsonConvert.SerializeObject(persistedActivities, Formatting.Indented));
            }
        }
    }
}
