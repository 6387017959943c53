namespace Autodesk.Dorvanex.A360Client
{
    /// <summary>
    /// The error codes an <see cref="A360ClientSDKException"/> carries.
    /// </summary>
    public enum ErrorCode
    {
        Unknown = 0,
        AuthenticationFail,
        /// <summary>
        /// No response came back from the service (it could not be reached, or did not answer in time).
        /// </summary>
        RequestTimeout,
        ProjectNotFound,
        UserNotFound,
        ModelNotFound,
        FileUploadFail,
        FileVersionAlreadyExist,
        EnableSkyscraperExtensionFail,
    }
}
