/*
 * Configuration element holding the optional path and query for the single-file document service;
 * each falls back to its declared default.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API to upload a single file with one http post.
    /// </summary>
    internal class DocStoreSingleFileRestAPIElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = false, DefaultValue="docstore/services/document")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        }

        /// <summary>
        /// The query is a composite format template with one placeholder, {0}, which fills the
        /// token value.
        /// </summary>
        [ConfigurationProperty("query", IsRequired = false, DefaultValue = "token={0}")]
        public string Query
        {
            get
            {
                return (string)this["query"];
            }
        } 
    }
}
