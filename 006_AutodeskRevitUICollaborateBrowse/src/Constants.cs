/*
 * Fixed strings for the sign-in redirect that ServiceHelper builds: server addresses, path
 * segments and query key names, plus a project address pattern.
 */
namespace Autodesk.Revit.UI.CollaborateBrowser
{
    class Constants
    {
        /* build A360 project url */
        public static readonly string A360ProjectUrlSchema = "{0}/portal/groups/{1}";

        /* redirect url constants */
        public static readonly string[] OAuthRedirectPathComponents = new string[]{"oauth", "OAuthRedirect"};
        
        /// <summary>
        /// Query key under which the twice URL-encoded target address is added to the redirect.
        /// </summary>
        public static readonly string OAuthRedirect = "oauth_redirect_url";

        /* oxygen server urls*/
        public static readonly string[] OxygenServerUrls = new string[] { "https://accounts.autodesk.com", "https://accounts-staging.autodesk.com", "http://accounts-dev.autodesk.com" };

        /// <summary>
        /// Tokens equal to this word are dropped when the signed header is split into query
        /// parameters.
        /// </summary>
        public static readonly string OAuth = "OAuth";
    }
}
