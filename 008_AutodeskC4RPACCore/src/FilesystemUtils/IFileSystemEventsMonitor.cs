using System;

namespace Autodesk.C4R.PAC.Core.FilesystemUtils
{
    /// <summary>
    /// File system events monitor.
    /// </summary>
    public interface IFilesystemEventsMonitor : IDisposable
    {
        /// <summary>
        /// Invoked when some file system event has occured: file has been added or deleted; or its size has changed.
        /// </summary>
        event EventHandler<EventArgs> FileSystemEventOccurred;

        /// <summary>
        /// Call this method to notify FilesystemEventsMonitor that we fetched and stored a new file in the cache.
        /// Needed because Qfile.dll holds exclusive lock when writing into the file, which prevents FilesystemEventsMonitor 
        /// from receiving filesize size modification events from the OS.
        /// </summary>
        void FileAdded();

        /// <summary>
        /// Call this method to notify FilesystemEventsMonitor that we deleted a file from the cache.
        /// Needed because .net's FileSystemWatcher seems to sometimes miss this event.
        /// </summary>
        void FileDeleted();
    }
}
