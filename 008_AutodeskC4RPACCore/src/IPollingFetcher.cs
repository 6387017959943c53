namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Fetches data on pull notification, in response to ModelVersionChanged event published by Notification service.
    /// </summary>
    public interface IPollingFetcher
    {
        /// <summary>
        /// Try fetching some resources.  Check the statuscode for the result
        /// </summary>
        /// <param name="cacheMetadata"></param>
        /// <returns>whether or not model was fetches for pulling or pushing</returns>
        bool FetchStreams(CacheModelMetadata cacheMetadata);
    }
}
