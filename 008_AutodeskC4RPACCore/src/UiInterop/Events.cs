using System;
using System.Collections.Generic;
using RevitAccelerator.UiInterop.Eventing;

namespace RevitAccelerator.UiInterop.Events.Core
{
    /// <summary>
    /// UI to core: set the disk cache limit.
    /// </summary>
    public class SetDiskCacheLimitEvent : PacEvent
    {
        public long NewLimitInGB { get; set; }
    }

    /// <summary>
    /// UI to core: set the disk cache limit back to the cloud configuration's default.
    /// </summary>
    public class SetDefaultDiskCacheLimitEvent : PacEvent
    {
    }

    public enum SetDiskCacheLimitUpdateResult
    {
        Success,
        TrimFactorAboveMax,
        TrimFactorBelowMin,
        UnknownFailure,
        GeneralFailure
    }

    /// <summary>
    /// Core to UI: the answer to a set-limit event.
    /// </summary>
    public class SetDiskCacheLimitUpdatedEvent : PacEvent
    {
        public long NewLimitGB { get; set; }

        public SetDiskCacheLimitUpdateResult Result { get; set; }
    }

    /// <summary>
    /// Core to UI: the cache's settings and use.
    /// </summary>
    public class PacCacheViewSettingsEvent : PacEvent
    {
        public string RootCachePath { get; set; }
        public long TotalStorageAvailableBytes { get; set; }
        public long UsedSpaceBytes { get; set; }
        public int DiskCacheLimitGB { get; set; }
        public int DiskCacheLimitDefaultConfigGB { get; set; }
    }
}

namespace RevitAccelerator.UiInterop.Events.UI
{
    /// <summary>
    /// UI to core: show the cache's settings.
    /// </summary>
    public class ViewSettingsEvent : PacEvent
    {
    }

    /// <summary>
    /// UI to core: the help links of these items.
    /// </summary>
    public class GetHelpItemUrlsEvent : PacEvent
    {
        public List<string> ItemGuids { get; set; } = new List<string>();
    }

    /// <summary>
    /// Core to UI: the help link of each item asked for.
    /// </summary>
    public class HelpItemUrlsFilledEvent : PacEvent
    {
        public Dictionary<string, Uri> ItemUris { get; set; }
    }
}
