/*
 * Works out how many bytes the local cache may occupy on the drive that holds RootCachePath. Free
 * space, plus what the cache folder already uses, minus a safety gap taken as a percentage of the
 * drive size, gives the space the cache can take. The cache-size setting then caps that value. A
 * settings flag decides whether the caller gets the raw available space or the capped limit.
 * Settings and the file system are read on every call; nothing is cached between calls.
 */
using System.IO.Abstractions;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.Settings;

namespace Autodesk.C4R.PAC.Core.FilesystemUtils
{
    public class DiskCacheSpaceCalculator : IDiskCacheSpaceCalculator
    {
        private readonly ILog            _logger;
        private readonly ISettingsManager _settingsManager;
        private readonly IFileSystem     _fileSystem;

        public DiskCacheSpaceCalculator(ILog logger, ISettingsManager settingsManager, IFileSystem fileSystem)
        {
            _logger          = logger;
            _settingsManager = settingsManager;
            _fileSystem      = fileSystem;
        }

        /// <summary>
        /// Both values are always computed, and their log lines are written, before the
        /// IsUseAvailableDiskSpace flag picks which one to return.
        /// </summary>
        public long GetAllocatedDiskCacheLimitBytes(long cacheFolderSizeBytes)
        {
            var availableToTakeDiskSpaceBytes = CalculateAvailableToTakeDiskSpaceBytes(_settingsManager.DiskGapPercentage, cacheFolderSizeBytes);

            var availableCacheLimitBytes = GetAvailableCacheLimitBytes(_settingsManager.DiskCacheLimitGB, availableToTakeDiskSpaceBytes);

            if (_settingsManager.IsUseAvailableDiskSpace)
                return availableToTakeDiskSpaceBytes;

            return availableCacheLimitBytes;
        }

        /// <summary>
        /// The cache folder's current size is added back because those bytes would be freed and
        /// reused if the cache were rebuilt. The result can be zero or negative when free space is
        /// below the gap.
        /// </summary>
        internal long CalculateAvailableToTakeDiskSpaceBytes(int diskGapPercentage, long cacheFolderSizeBytes)
        {
            var drivePath = _fileSystem.Path.GetPathRoot(_settingsManager.RootCachePath); 
            
            if (!_fileSystem.Directory.Exists(drivePath))
            {
                _logger.Info($"Cannot find drive where PAC folder locates: {_settingsManager.RootCachePath}. Selected zero value for available disk space to take by PAC.");
                // A missing drive root yields 0, which GetAvailableCacheLimitBytes treats as "no
                // room" and answers with the configured limit.
                return 0L;
            }

            var driveInfo = _fileSystem.DriveInfo.New(drivePath);

            var cachedDiskSpaceBytes = driveInfo.AvailableFreeSpace;

            var totalDiskSpaceBytes = driveInfo.TotalSize;
            
            // Multiplying before dividing keeps integer precision. For a 500 GB drive and a 10%
            // gap this gives 50 GB.
            var diskGapBytes = (totalDiskSpaceBytes * diskGapPercentage) / 100;

            // Example: 40 GB free plus a 20 GB cache folder minus a 50 GB gap gives 10 GB.
            var availableToTakeDiskSpaceBytes = cachedDiskSpaceBytes + cacheFolderSizeBytes - diskGapBytes;

            _logger.Info(
                $"Available system drive space for PAC: {cachedDiskSpaceBytes.BytesToMb()} MB. Total system drive space: {totalDiskSpaceBytes.BytesToMb()} MB. Calculated free space dependning on the disk gap, disk size and used by PAC folder: {availableToTakeDiskSpaceBytes.BytesToMb()} MB");

            return availableToTakeDiskSpaceBytes;
        }

        /// <summary>
        /// Picks the smaller of the configured limit and the available space. When available space
        /// is zero or negative, it falls back to the configured limit instead of returning a
        /// non-positive size.
        /// </summary>
        internal long GetAvailableCacheLimitBytes(int settingsDiskCacheLimitGB, long availableDiskSpaceBytes)
        {
            long availableCacheLimitBytes;
            
            // The int GB setting is widened to long before conversion, so 30 becomes
            // 32,212,254,720 bytes without int overflow.
            var settingsDiskCacheLimitBytes = ConversionExtensions.GbToBytes(settingsDiskCacheLimitGB);

            if (availableDiskSpaceBytes <= 0L)
            {
                availableCacheLimitBytes = settingsDiskCacheLimitBytes;
                _logger.Info(
                    $"Available drive space less than safe user disk gap. Selected minimial disk cache limit: {settingsDiskCacheLimitGB} GB");
            }
            else if (availableDiskSpaceBytes > settingsDiskCacheLimitBytes)
            {
                availableCacheLimitBytes = settingsDiskCacheLimitBytes;
                _logger.Info($"Disk cache limit: {availableCacheLimitBytes.BytesToMb()} MB");
            }
            else
            {
                // Example: 10 GB available against a 30 GB setting trims the limit to 10 GB (10240
                // MB).
                availableCacheLimitBytes = availableDiskSpaceBytes;
                _logger.Info(
                    $"Not enough available space on the computer for the selected cache limit, cache limit trimmed to {availableCacheLimitBytes.BytesToMb()} MB");
            }

            return availableCacheLimitBytes;
        }
    }
}
