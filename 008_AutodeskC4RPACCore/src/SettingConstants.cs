namespace Autodesk.C4R.PAC.Core
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// The constants used for Config values and defaults.
    /// </summary>
    public static class SettingConstants
    {
        /// <summary>
        /// The maximum trim periods seconds
        /// </summary>
        public const int MaxTrimPeriosSeconds = 3600; // 1 hour

        /// <summary>
        /// The maximum queue depth
        /// </summary>
        public const int MaxQueueDepth = 1000;

        /// <summary>
        /// The maximum cache item TTL
        /// </summary>
        public const int MaxCacheItemTtlHours = 720; // 720 hours => 30 days

        /// <summary>
        /// The maximum revision fetch limit
        /// </summary>
        public const int MaxRevisionFetchLimit = 256;

        /// <summary>
        /// The maximum poll frequency seconds
        /// </summary>
        public const int MaxPollFrequencySeconds = 5 * 60;

        /// <summary>
        /// The maximum poll filesystem events interval seconds
        /// </summary>
        public const int MaxPollFilesystemEventsIntervalSec = 5 * 60;

        /// <summary>
        /// The maximum user disk gap percentage
        /// </summary>
        public const int MaxUserDiskGapPercentage = 15;

        /// <summary>
        /// The minimum disk cache limit gigabytes
        /// </summary>
        public const int MinDiskCacheLimitGB = 1;

        /// <summary>
        /// The minimum trim period seconds
        /// </summary>
        public const int MinTrimPeriodSeconds = 60;

        /// <summary>
        /// The minimum queue depth
        /// </summary>
        public const int MinQueueDepth = 1;

        /// <summary>
        /// The minimum cache item TTL hours
        /// </summary>
        public const int MinCacheItemTtlHours = 24;

        /// <summary>
        /// The minimum revision fetch limit
        /// </summary>
        public const int MinRevisionFetchLimit = 128;

        /// <summary>
        /// The minimum poll frequency seconds
        /// </summary>
        public const int MinPollFrequencySeconds = 30;

        /// <summary>
        /// The minimum user disk gap percentage
        /// </summary>
        public const int MinUserDiskGapPercentage = 5;

        /// <summary>
        /// The minimum poll filesystem events interval seconds
        /// </summary>
        public const int MinPollFilesystemEventsIntervalSec = 1;


        /// <summary>
        /// The default disk cache limit gigabyte
        /// </summary>
        public const int DefaultDiskCacheLimitGB = 5;

        /// <summary>
        /// The default trim period seconds
        /// </summary>
        public const int DefaultTrimPeriodSeconds = 15 * 60; // 15 minutes

        /// <summary>
        /// The default queue depth
        /// </summary>
        public const int DefaultQueueDepth = 200;

        /// <summary>
        /// The default cache item TTL hours
        /// </summary>
        public const int DefaultCacheItemTtlHours = 15 * 24; // 15 days

        /// <summary>
        /// The default revision fetch limit
        /// </summary>
        public const int DefaultRevisionFetchLimit = MaxRevisionFetchLimit;

        /// <summary>
        /// The default poll frequency seconds
        /// </summary>
        public const int DefaultPollFrequencySeconds = MinPollFrequencySeconds;

        /// <summary>
        /// The default maximum poll frequency random buffer seconds
        /// </summary>
        public const int DefaultMaxPollFrequencyRandomBufferSeconds = 30;

        /// <summary>
        /// The default user disk gap percentage
        /// </summary>
        public const int DefaultUserDiskGapPercentage = 10;

        /// <summary>
        /// The default use available disk space
        /// </summary>
        public const bool DefaultUseAvailableDiskSpace = false;

        /// <summary>
        /// The default poll filesystem events interval seconds
        /// </summary>
        public const int DefaultPollFilesystemEventsIntervalSec = 15;


        /// <summary>
        /// The Revit PAC disk cache limit name
        /// </summary>
        public const string DiskCacheLimitName = "DiskCacheLimitGB";

        /// <summary>
        /// The Revit PAC disk gap percentage name
        /// </summary>
        public const string DiskGapPercentageName = "DiskGapPercentage";

        /// <summary>
        /// The Revit PAC Trim Frequency Sec name
        /// </summary>
        public const string TrimFrequencySecName = "TrimFrequencySec";

        /// <summary>
        /// The Revit PAC queue depth name
        /// </summary>
        public const string QueueDepthName = "QueueDepth";

        /// <summary>
        /// The Cloud Config queue depth name
        /// </summary>
        public const string CloudMaxQueueDepthName = "maxQueueDepth";

        /// <summary>
        /// The Revit PAC cache item TTL hours name
        /// </summary>
        public const string CacheItemTTLHoursName = "CacheItemTTLHours";

        /// <summary>
        /// The Revit PAC revision fetch limit name
        /// </summary>
        public const string RevisionFetchLimitName = "RevisionFetchLimit";

        /// <summary>
        /// The Revit PAC poll frequency sec name
        /// </summary>
        public const string PollFrequencySecName = "PollFrequencySec";

        /// <summary>
        /// The Revit PAC maximum poll frequency sec random buffer name
        /// </summary>
        public const string MaxPollFrequencySecRandomBufferName = "MaxPollFrequencySecRandomBuffer";

        /// <summary>
        /// The Revit PAC is use available disk space name
        /// </summary>
        public const string IsUseAvailableDiskSpaceName = "IsUseAvailableDiskSpace";

        /// <summary>
        /// The Revit PAC configuration folder name
        /// </summary>
        public const string ConfigFolderName = @"Autodesk/Revit/Revit Personal Accelerator";

        /// <summary>
        /// The name of the Revit PAC PollFilesystemEventsIntervalSec setting
        /// </summary>
        public const string PollFilesystemEventsIntervalSecName = "PollFilesystemEventsIntervalSec";

        /// <summary>
        /// (Read-only)Default settings in a priority sequence; Most preferred toward the top.  I.E. - if we don't see a value in the config block, try to get the value in DefaultCloudSetting.  If we cannot locate a value for DefaultCloudSetting, we will use DefaultAcceleratorSetting in closest conforming order to 'MinimumAcceleratorSetting'
        /// </summary>
        internal static readonly ReadOnlyDictionary<string, object> DefaultAcceleratorSettings = new ReadOnlyDictionary<string, object>(new Dictionary<string, object>
        {
            { DiskCacheLimitName, DefaultDiskCacheLimitGB },
            { TrimFrequencySecName, DefaultTrimPeriodSeconds },
            { QueueDepthName, DefaultQueueDepth },
            { RevisionFetchLimitName, DefaultRevisionFetchLimit },
            { PollFrequencySecName, DefaultPollFrequencySeconds },
            { MaxPollFrequencySecRandomBufferName, DefaultMaxPollFrequencyRandomBufferSeconds },
            { DiskGapPercentageName, DefaultUserDiskGapPercentage },
            { IsUseAvailableDiskSpaceName, DefaultUseAvailableDiskSpace },
            { CacheItemTTLHoursName, DefaultCacheItemTtlHours },
            { PollFilesystemEventsIntervalSecName, DefaultPollFilesystemEventsIntervalSec }
        });

        /// <summary>
        /// (Read-only)The minimum acceptable (will be remapped) Accelerator settings for non-remote/json settings
        /// </summary>
        internal static readonly ReadOnlyDictionary<string, int> MinAcceleratorSettingsValues = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { DiskCacheLimitName, MinDiskCacheLimitGB },
            { TrimFrequencySecName, MinTrimPeriodSeconds },
            { QueueDepthName, MinQueueDepth },
            { RevisionFetchLimitName, MinRevisionFetchLimit },
            { PollFrequencySecName, MinPollFrequencySeconds },
            { DiskGapPercentageName, MinUserDiskGapPercentage },
            { CacheItemTTLHoursName, MinCacheItemTtlHours },
            { MaxPollFrequencySecRandomBufferName, 0 },
            { PollFilesystemEventsIntervalSecName, MinPollFilesystemEventsIntervalSec }
        });

        /// <summary>
        /// (Read-only)The maximum acceptable (will be remapped) Accelerator settings for non-remote/json settings 
        /// </summary>
        internal static readonly ReadOnlyDictionary<string, int> MaxAcceleratorSettingsValues = new ReadOnlyDictionary<string, int>(new Dictionary<string, int>
        {
            { QueueDepthName, MaxQueueDepth },
            { RevisionFetchLimitName, MaxRevisionFetchLimit },
            { PollFrequencySecName, MaxPollFrequencySeconds },
            { DiskGapPercentageName, MaxUserDiskGapPercentage },
            { CacheItemTTLHoursName, MaxCacheItemTtlHours },
            { MaxPollFrequencySecRandomBufferName, 30 },
            { TrimFrequencySecName, MaxTrimPeriosSeconds },
            { PollFilesystemEventsIntervalSecName, MaxPollFilesystemEventsIntervalSec },
        });
    }
}
