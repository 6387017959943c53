/*
 * Configuration element holding the path and query for listing the current user's projects.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// API to get projects of the current user
    /// </summary>
    internal class GetProjectsRestAPIElement : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = false, DefaultValue = "communities/api/projects")]
        public string Path
        {
            get
            {
                return (string)this["path"];
            }
        }

        /// <summary>
        /// {0} is the start index and {1} the page count; every other flag is fixed text, so
        /// changing sorting or filtering means overriding the whole query in configuration.
        /// </summary>
        [ConfigurationProperty("query", IsRequired = false, DefaultValue = "startIndex={0}&count={1}&mode=all&showRecommended=false&showRecent=false&showActive=false&showPinned=false&showDeactivated=false&sortMode=activityIndex&sortOrder=desc&access=member")]
        public string Query
        {
            get
            {
                return (string)this["query"];
            }
        } 
    }
}
