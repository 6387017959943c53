namespace Autodesk.RevitServer.Management.Client.ObjectModel
{
    /// <summary>
    /// Enum for all known Revit versions.
    /// </summary>
    public enum ProjectVersion
    {
        /// <summary>
        /// Undefined version, server may use default version.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Project version is undefined or WL only type.
        /// </summary>
        V1 = 1,
        /// <summary>
        /// Project version is cloud only type.
        /// </summary>
        V2 = 2,
        /// <summary>
        /// Project version is WL + cloud models type. Unused so far.
        /// </summary>
        V3 = 3,
        /// <summary>
        /// Project version is 2018 type, all cloud models support single and multiple users.
        /// </summary>
        V4 = 4,
        /// <summary>
        /// Project version is 2019 type, all cloud models support single users only.
        /// </summary>
        V5 = 5,
        /// <summary>
        ///  Project version is 2019 type, all cloud models support multi users only.
        /// </summary>
        V6 = 6,
        /// <summary>
        /// Project version is 2020 type. All cloud models support single users only.
        /// </summary>
        V7 = 13,
        /// <summary>
        /// Project version is 2020 type. All cloud models support multi-user only.
        /// </summary>
        V8 = 14,
        /// <summary>
        /// Project version is 2020 type, all cloud models support single and multi-users.
        /// </summary>
        V9 = 15,
        /// <summary>
        /// Project version is 2020 type, all cloud models support resource library only.
        /// </summary>
        V10 = 16,
        /// <summary>
        /// Project version is 2020 type, all cloud models support single, multi-users and resource library.
        /// </summary>
        V11 = 17,
    }
}
