namespace Autodesk.Dorvanex.A360Client.Configuration
{
    #region Using namespaces

    using System.Configuration;

    #endregion

    /// <summary>
    /// Config element for the doc store permlink REST API.
    ///</summary>
    internal class DocStorePermlinkRestAPIElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the path portion of the URL for invoking DocStore Permlink service.
        /// </summary>
        [ConfigurationProperty("path", IsRequired = false, DefaultValue = "docstore/services/upload/{0}")]
        public string Path
        {
            // Falls back to "docstore/services/upload/{0}" when the attribute is missing; {0} is a
            // format placeholder filled in by whatever code formats this path.
            get { return (string)base["path"]; }
        }
    }
}
