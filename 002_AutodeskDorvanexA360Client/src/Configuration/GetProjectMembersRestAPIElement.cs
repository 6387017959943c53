/*
 * Configuration element holding the path and query templates for listing a project's members.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API to get members of a project
    /// </summary>
    internal class GetProjectMembersRestAPIElement : ConfigurationElement
    {
        /// <summary>
        /// The {0} placeholder takes the project identifier inside the path.
        /// </summary>
        [ConfigurationProperty("path", IsRequired = false, DefaultValue = "communities/api/projects/{0}/members")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        }

        /// <summary>
        /// {0} is the start index and {1} the page size; formatting with 50 and 50 gives
        /// "startIndex=50&amp;count=50", while the other parameters are fixed.
        /// </summary>
        [ConfigurationProperty("query", IsRequired = false, DefaultValue = "includeEmptyFields=false&startIndex={0}&count={1}&mode=all&sortMode=alphabetical&sortOrder=asc")]
        public string Query
        {
            get
            {
                return (string)this["query"];
            }
        } 
    }
}
