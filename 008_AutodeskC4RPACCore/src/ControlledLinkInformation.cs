namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Class contains the models info for forge project id and version urn.
    /// </summary>
    public class ControlledLinkInformation
    {
        /// <summary>
        /// Forge project id.
        /// </summary>
        public string ForgeProjectId { get; set; }

        /// <summary>
        /// Version urn.
        /// </summary>
        public string VersionUrn { get; set; }
    }
}
