/*
 * Maps the client's custom configuration section onto typed accessors. It exposes optional child
 * elements for the hub endpoint, account credentials, concurrency and paging, plus one element per
 * REST operation. Request types read these through A360ClientConfigurator.Section and fill each
 * operation's Path and Query format strings with their own values. Because every property is
 * declared with IsRequired = false, a section that leaves any of them out still loads.
 */
using Autodesk.Dorvanex.Http;
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// Each property pairs a ConfigurationProperty name with an indexer lookup using the same
    /// string. The indexer finds the value by that name, so the attribute and the getter's key must
    /// be renamed together.
    /// </summary>
    internal class A360ClientSection : ConfigurationSection
    {
        [ConfigurationProperty("a360hubendpoint", IsRequired = false)]
        public EndpointElement A360HubEndpoint
        {
            // EndpointElement comes from Autodesk.Dorvanex.Http, which is why that namespace is
            // imported.
            get { return (EndpointElement)this["a360hubendpoint"]; }
        }

        [ConfigurationProperty("account", IsRequired = false)]
        public A360CredentialsElement Credentials
        {
            get { return (A360CredentialsElement)this["account"]; }
        }

        [ConfigurationProperty("concurrency", IsRequired = false)]
        public ConcurrencyElement Concurrency
        {
            get { return (ConcurrencyElement)this["concurrency"]; }
        }

        [ConfigurationProperty("paging", IsRequired = false)]
        public PagingElement Paging
        {
            get { return (PagingElement)this["paging"]; }
        }

        /// <summary>
        /// The dotted names are the literal XML element names expected inside the section in the
        /// config file.
        /// </summary>
        [ConfigurationProperty("restapi.docstore.multifiles", IsRequired = false)]
        public DocStoreMultiFilesRestAPIElement DocStoreMultiFilesRestAPI
        {
            get { return (DocStoreMultiFilesRestAPIElement)this["restapi.docstore.multifiles"]; }
        }

        [ConfigurationProperty("restapi.docstore.singlefile", IsRequired = false)]
        public DocStoreSingleFileRestAPIElement DocStoreSingleFileRestAPI
        {
            get { return (DocStoreSingleFileRestAPIElement)this["restapi.docstore.singlefile"]; }
        }

        [ConfigurationProperty("restapi.searchusers", IsRequired = false)]
        public SearchUsersRestAPIElement SearchUsersRestAPI
        {
            get { return (SearchUsersRestAPIElement)this["restapi.searchusers"]; }
        }

        [ConfigurationProperty("restapi.getuserprofile", IsRequired = false)]
        public GetUserProfileRestAPIElement GetUserProfileRestAPI
        {
            // GetUserProfileRequest uses this Path unchanged and formats the Query with the
            // account id as {0}.
            get { return (GetUserProfileRestAPIElement)this["restapi.getuserprofile"]; }
        }

        [ConfigurationProperty("restapi.getproject", IsRequired = false)]
        public GetProjectRestAPIElement GetProjectRestAPI
        {
            // GetProjectRequest uses this Path unchanged and formats the Query with the project id
            // as {0}.
            get { return (GetProjectRestAPIElement)this["restapi.getproject"]; }
        }

        [ConfigurationProperty("restapi.getprojects", IsRequired = false)]
        public GetProjectsRestAPIElement GetProjectsRestAPI
        {
            // GetProjectsRequest formats this Query with StartIndex as {0} and Count as {1}. With
            // the constructor defaults, these are 0 and -1.
            get { return (GetProjectsRestAPIElement)this["restapi.getprojects"]; }
        }

        [ConfigurationProperty("restapi.getprojectmembers", IsRequired = false)]
        public GetProjectMembersRestAPIElement GetProjectMembersRestAPI
        {
            // Both strings are format templates here. The Path receives the project id as {0}, and
            // the Query receives StartIndex as {0} and Count as {1}. For example, a request built
            // with startIndex 20 and count 10 puts 20 and 10 into the query.
            get { return (GetProjectMembersRestAPIElement)this["restapi.getprojectmembers"]; }
        }

        [ConfigurationProperty("restapi.gethubs", IsRequired = false)]
        public GetHubsRestAPIElement GetHubsRestAPI
        {
            get { return (GetHubsRestAPIElement)this["restapi.gethubs"]; }
        }

        [ConfigurationProperty("restapi.getuploadtokens", IsRequired = false)]
        public GetUploadTokensRestAPIElement GetUploadTokensRestAPI
        {
            get { return (GetUploadTokensRestAPIElement)this["restapi.getuploadtokens"]; }
        }

        [ConfigurationProperty("restapi.upload", IsRequired = false)]
        public UploadRestAPIElement UploadRestAPI
        {
            get { return (UploadRestAPIElement)this["restapi.upload"]; }
        }

        [ConfigurationProperty("restapi.enableskyscraperextension", IsRequired = false)]
        public EnableSkyscraperExtensionAPIElement EnableSkyscraperExtensionAPI
        {
            get { return (EnableSkyscraperExtensionAPIElement)this["restapi.enableskyscraperextension"]; }
        }

        [ConfigurationProperty("restapi.checkskyscraperextension", IsRequired = false)]
        public CheckSkyscraperExtensionAPIElement CheckSkyscraperExtensionAPI
        {
            get { return (CheckSkyscraperExtensionAPIElement)this["restapi.checkskyscraperextension"]; }
        }

        [ConfigurationProperty("restapi.docstore.permalink", IsRequired = false)]
        public DocStorePermlinkRestAPIElement DocStorePermalinkAPI
        {
            get { return (DocStorePermlinkRestAPIElement)this["restapi.docstore.permalink"]; }
        }
    }

    /// <summary>
    /// Holds the attributes of the section's "account" element, read through the Credentials
    /// property.
    /// </summary>
    internal class A360CredentialsElement : ConfigurationElement
    {
        [ConfigurationProperty("key", IsRequired = false)]
        public string ConsumerKey
        {
            // The getter casts the stored value to string, so the "key" attribute is read as plain
            // text with no further parsing.
            get { return (string)this["key"]; }
        }

        [ConfigurationProperty("secret", IsRequired = false)]
        public string ConsumerSecret
        {
            get { return (string)this["secret"]; }
        }

        [ConfigurationProperty("server", IsRequired = false)]
        public string Server
        {
            get { return (string)this["server"]; }
        }
    }
}
