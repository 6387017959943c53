using System;
using System.Collections.Generic;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Authentication wrapper interface.
    /// </summary>
    public interface IPacAuth : IDisposable
    {
        /// <summary>
        /// Returns the Oxygen user id.
        /// </summary>
        string OxygenUserId { get; }

        /// <summary>
        /// Signs given web service call. Puts OAuth two-legged header in the request.
        /// </summary>
        /// <param name="action">Web service call to sign.</param>
        /// <param name="requestType">A number to distinguish different actions when counting routs</param>
        void UpdateOAuthHeader(IClientAction action, int requestType);

        /// <summary>
        /// Refreshes id token.
        /// </summary>
        void UpdateIdToken();

        /// <summary>
        /// Checks if the authentication is valid.
        /// </summary>
        /// <returns>True if authohentication is valid.</returns>
        bool IsValidLogin();

        /// <summary>
        /// Checks if PAC is running in FedRAMP environment.
        /// </summary>
        /// <returns>True if PAC is running in FedRAMP environment, false if not.</returns>
        bool IsFedRampEnvironment();

        /// <summary>
        /// Signs given uri with OAuth two legged.
        /// Used for SWC
        /// </summary>
        /// <param name="absoluteUri">Uri to sign.</param>
        /// <param name="requestType">A number to distinguish different actions when counting routs</param>
        /// <param name="requestParams">key/value pairs list of extra request parameters to be included in the signature</param>
        /// <returns>String representing signed url with requested parameters</returns>
        string GetSignedURL(string absoluteUri, int requestType, List<KeyValuePair<string, string>> requestParams);

        /// <summary>
        /// Gets the CAS (SSO middleware) identity token
        /// </summary>
        /// <returns></returns>
        string GetIdToken();

        /// <summary>
        /// Get the CAS (SSO middleware) description from the identity token
        /// </summary>
        /// <returns></returns>
        string GetSSOMiddlewareDescription();
    }
}
