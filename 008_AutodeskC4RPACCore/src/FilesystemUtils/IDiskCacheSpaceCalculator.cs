namespace Autodesk.C4R.PAC.Core.FilesystemUtils
{
    /// <summary>
    /// Interface for disk cache space calculator.
    /// </summary>
    public interface IDiskCacheSpaceCalculator
    {
        /// <summary>
        /// Returns allocated space for disk cache.
        /// </summary>
        /// <param name="cacheFolderSizeBytes">Size of cache folder in bytes.</param>
        /// <returns>Space allocated for disk cache or -1 on error.</returns>
        long GetAllocatedDiskCacheLimitBytes(long cacheFolderSizeBytes);
    }
}
