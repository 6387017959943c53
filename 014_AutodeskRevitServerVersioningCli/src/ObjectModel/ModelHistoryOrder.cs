namespace Autodesk.RevitServer.Versioning.Client.ObjectModel
{
    /// <summary>
    /// Sort order of model history.
    /// </summary>
    public enum ModelHistoryOrder
    {
        /// <summary>
        /// Sort model history by version descending.
        /// </summary>
        VersionDescending,
        /// <summary>
        /// Sort model history by version ascending.
        /// </summary>
        VersionAscending,
        /// <summary>
        /// Sort model history by user descending.
        /// </summary>
        UserDescending,
        /// <summary>
        /// Sort model history by user ascending.
        /// </summary>
        UserAscending
    }
}
