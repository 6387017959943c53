namespace Autodesk.RevitServer.Management.Client
{
    /// <summary>
    /// Contains the path and query names used in request Uris.
    /// </summary>
    internal static class UriNames
    {
        /// <summary>
        /// These names mirror the literals used by the address builders, which do not reference
        /// them, so both have to be changed together.
        /// </summary>
        public const string ProjectsPath = "projects";
        public const string ModelsPath = "models";
        public const string UsersPath = "users";
        public const string ResourcesPath = "resources";
        public const string ContentPath = "content";

        public const string ModelQuery = "modelId";
        public const string DeletedModelsQuery = "deletedModels";
    }
}
