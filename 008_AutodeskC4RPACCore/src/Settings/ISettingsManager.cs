namespace Autodesk.C4R.PAC.Core.Settings
{
    /// <summary>
    /// Interface for settings manager.
    /// </summary>
    public interface ISettingsManager
    {
        /// <summary>
        /// Returns root cache path.
        /// </summary>
        string RootCachePath { get; }

        /// <summary>
        /// Returns disk cache limit in gigabytes.
        /// </summary>
        int DiskCacheLimitGB { get; }

        /// <summary>
        /// Returns disk cache limit in gigabytes for default cloud config.
        /// </summary>
        int DiskCacheLimitDefaultCloudConfigGB { get; }

        /// <summary>
        /// Returns disk space gap in percentage. The gap is used to prevent PAC from occupying all free disk space.
        /// </summary>
        int DiskGapPercentage { get; }

        /// <summary>
        /// Minimum number of seconds between trims.
        /// </summary>
        int TrimFrequencySec { get; }

        int QueueDepth { get; }

        int CacheItemTTLHours { get; }

        int RevisionFetchLimit { get; }

        /// <summary>
        /// Base polling interval in seconds. MaxPollFrequencySecRandomBuffer adds random jitter up
        /// to that many seconds, for example 300 + 0..60.
        /// </summary>
        int PollFrequencySec { get; }

        int MaxPollFrequencySecRandomBuffer { get; }

        /// <summary>
        /// When true, the cache may grow into the available disk space, minus DiskGapPercentage.
        /// </summary>
        bool IsUseAvailableDiskSpace { get;}

        int PollFilesystemEventsIntervalSec { get; }

        /// <summary>
        /// Takes a long even though DiskCacheLimitGB is an int. Values beyond int.MaxValue cannot
        /// be read back through DiskCacheLimitGB.
        /// </summary>
        void SetDiskCacheSizeLimitGB(long newSizeGB);

    }
}
