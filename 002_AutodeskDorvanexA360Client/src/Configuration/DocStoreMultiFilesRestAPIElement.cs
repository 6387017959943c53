using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API to upload multiple files with multiple http posts.
    /// </summary>
    internal class DocStoreMultiFilesRestAPIElement : ConfigurationElement
    {
        /// <summary>
        /// This element has no query attribute, unlike the single-file upload.
        /// </summary>
        [ConfigurationProperty("path", IsRequired = false, DefaultValue = "docstore/services/upload")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        } 
    }
}
