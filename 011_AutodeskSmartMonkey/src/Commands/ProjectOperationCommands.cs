using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Utility;
using System;
using System.Diagnostics;

namespace Autodesk.SmartMonkey.Commands
{
    /// <summary>
    /// Encapsulate logics to handle commands on projects.
    /// </summary>
    public class ProjectOperationCommands
    {
        /// <summary>
        /// Check if current selected project allow to cick on A360Project add member command link.
        /// </summary>
        /// <param name="project">current operating project.</param>
        /// <returns>true to enable the command link.</returns>
        public static bool CanGoToA360ProjectSettings(ProjectDataBindingDecorator project)
        {
            // Only a null check; the settings link is enabled for any project, whatever its Url
            // holds.
            return project != null;
        }

        /// <summary>
        /// Open the project settings page in the browser.
        /// </summary>
        /// <param name="project"></param>
        public static void GoToA360ProjectSettings(ProjectDataBindingDecorator project)
        {
            // Any failure, whether building the redirect URL or starting the browser, is only
            // logged as a warning, so the click never throws into the UI.
            try
            {
                // The project's URL is passed through the OAuth redirect helper first, and
                // Process.Start then opens the result.
                string url = OAuthHelper.GetRedirectUrl(project.Url, "GET");
                Process.Start(url);
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(typeof(ProjectOperationCommands), e.ToString());
            }
        }
    }

}
