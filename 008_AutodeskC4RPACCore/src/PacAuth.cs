/*
 * Wraps the SSO middleware to supply authentication for model-service calls. UpdateOAuthHeader and
 * UpdateIdToken write into the static AuthHeaderInserter, so the values they set apply to every
 * request that reads from it. IsValidLogin records the first logged-in user as OxygenUserId, which
 * GetSSOMiddlewareDescription and the OndemandFetcher session tokens depend on, so call it before
 * reading that id.
 */
using Autodesk.C4R.SingleSignOn.Middleware;
using Autodesk.Extensions;
using Autodesk.Http;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


namespace Autodesk.C4R.PAC.Core
{
    public class PacAuth : IPacAuth, IDisposable
    {
        #region State
        private readonly ISSOMiddleware _middleware;
        private bool _disposed = false;
        /// <summary>
        /// Starts as an empty string until IsValidLogin first runs.
        /// </summary>
        private string _oxygenUserId = string.Empty;

        public string OxygenUserId => _oxygenUserId;

        #endregion

        #region Public interface

        public PacAuth(ISSOMiddleware ssoMiddleware)
        {
            Check.IsNotNull(ssoMiddleware, nameof(ssoMiddleware));
            _middleware = ssoMiddleware;
        }

        public void UpdateOAuthHeader(IClientAction action, int requestType)
        {
            // The URL used for the header is the absolute URI of the model-service proxy for this
            // action.
            var uri = ProxyProvider.Instance.GetProxyUri<IModelService>(action);
            var url = uri.AbsoluteUri;
            AuthHeaderInserter.OAuthHeader = _middleware.GetAuthorizationHeader(url, requestType, null);
        }

        public void UpdateIdToken()
        {
            AuthHeaderInserter.IdToken = _middleware.GetIdToken();
        }

        public string GetIdToken()
        {
            return _middleware.GetIdToken();
        }

        public string GetSignedURL(string absoluteUri, int requestType, List<KeyValuePair<string, string>> requestParams)
        {
            // Returns whatever the middleware's GetAuthorizationHeader gives for this URI, request
            // type and parameters.
            return _middleware.GetAuthorizationHeader(absoluteUri, requestType, requestParams);
        }

        // Check if user is logged in
        public bool IsValidLogin()
        {
            var users = _middleware.GetLoggedInUsers();
            // With no logged-in users, FirstOrDefault sets the id to null rather than empty; the
            // list is enumerated again by Any.
            _oxygenUserId = users.FirstOrDefault();
            return users.Any();
        }

        public string GetSSOMiddlewareDescription()
        {
            // A null or blank id, meaning no login was seen yet, goes to the last branch.
            if(!string.IsNullOrWhiteSpace(_oxygenUserId))
            {
                var matchedSSO = _middleware.GetPreferredSSO(_oxygenUserId);
                if (matchedSSO != null)
                {
                    if (matchedSSO.IsCommercialEnvironment())
                    {
                        return "Match current user '" + _oxygenUserId + "' in PAC(" + matchedSSO.SDKDisplayName() + ") - commercial environment.";
                    }
                    else
                    {
                        return "Match current user '" + _oxygenUserId + "' in PAC(" + matchedSSO.SDKDisplayName() + ") - FedRamp environment.";
                    }
                }
                else
                {
                    return "Cannot match current user '" + _oxygenUserId + "' in any PAC(neither AdSSO nor IDSDK) - no proper description.";
                }
            }
            else
            {
                return "PAC(Unknown) - User doesn't login in, cannot find matched SSO Middleware";
            }
        }

        public bool IsFedRampEnvironment()
        {
            return _middleware.IsFedRampEnvironment();
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls release the middleware only once.
            if (!_disposed)
            {
                _disposed = true;
                // Release        
                _middleware?.Dispose();
            }
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
