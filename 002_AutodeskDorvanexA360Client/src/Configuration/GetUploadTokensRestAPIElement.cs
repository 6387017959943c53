/*
 * Configuration element holding the path and query for requesting upload tokens.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API to get upload tokens from A360
    /// </summary>
    internal class GetUploadTokensRestAPIElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = false, DefaultValue="upload/api/tokens")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        }

        /// <summary>
        /// The {0} placeholder is the number of tokens to request, so formatting with 3 gives
        /// "count=3&amp;target-app=DOCSTORE".
        /// </summary>
        [ConfigurationProperty("query", IsRequired = false, DefaultValue = "count={0}&target-app=DOCSTORE")]
        public string Query
        {
            get
            {
                return (string)this["query"];
            }
        } 
    }
}
