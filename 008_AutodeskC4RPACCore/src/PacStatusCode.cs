namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Defines status codes which could be returned by WCF.
    /// </summary>
    public enum PacStatusCode
    {
        /// <summary>
        /// No issues were found.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Resource has been successfully fetched.
        /// </summary>
        FetchSuccess = 100,

        /// <summary>
        /// Resource has been downloaded and moved into the cache: fetched.
        /// </summary>
        ResourcesDownloadedAndCached = FetchSuccess,

        /// <summary>
        /// Another process had already put the resource into the cache: fetched.
        /// </summary>
        ResourceCachedByAnotherProcess = FetchSuccess,

        /// <summary>
        /// Failed to fetch resource from cloud.
        /// </summary>
        FetchFailure = 200,

        /// <summary>
        /// Invalid argument has been passed.
        /// </summary>
        InvalidArgument = 300,

        /// <summary>
        /// Service Lifetime, Service Client or other General Service Error
        /// </summary>
        ServiceError = 400
    };
}
