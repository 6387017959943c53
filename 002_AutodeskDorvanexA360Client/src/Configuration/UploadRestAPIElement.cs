using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API to upload a file to the URI returned from getUploadTokens. It is the same API to upload files with single http post and multiple http posts.
    /// </summary>
    internal class UploadRestAPIElement : ConfigurationElement
    {
        /// <summary>
        /// {0} is a token returned by the upload-tokens API.
        /// </summary>
        [ConfigurationProperty("path", IsRequired = false, DefaultValue="upload/token/{0}")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        }

        [ConfigurationProperty("query", IsRequired = false, DefaultValue = "force-contenttype=true")]
        public string Query
        {
            get
            {
                return (string)this["query"];
            }
        } 
    }
}
