using Autodesk.Dorvanex.Configuration;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Net.Http;
using System;
using System.Net.Http;

namespace Autodesk.C4R.Client
{
    /// <summary>
    /// Base client for the C4R REST services. Contains metadata required by the service for authentication
    /// and traceability.
    /// </summary>
    internal abstract class RestServiceClientBase : RestServiceClient
    {
        /// <summary>
        /// Public and reassignable; StartSession replaces it, so requests sent after a restart
        /// carry the new key while the tenant and source stay fixed for the client's lifetime.
        /// </summary>
        public string SessionKey;
        private string ContextTenant;
        private string ConsumerSource; 

        /// <summary>
        /// Used to build the C4R services' data center clients. All common data needed for the service to
        /// work independently of any SDK user with whom it's shared, including the user credentials, must be
        /// given to this constructor.
        /// </summary>
        /// <param name="config">The data center's client configurations.</param>
        /// <param name="credentials">The credentials of the Bim360 user.</param>
        /// <param name="signer">Signer used to sign requests made to the data center's service.</param>
        /// <param name="contextTenant">
        /// Name of the custom application that makes use of C4R services. Not the consumer's name, ours.
        /// </param>
        public RestServiceClientBase(IWebServiceClientConfig config, IWebServiceCredentials credentials,
                                     IWebServiceRequestSigner signer, string contextTenant, string consumerSource) : base(config, credentials)
        {
            // These must be set before the BeforeRequest handler is attached, since every request
            // copies them into its metadata.
            ContextTenant = contextTenant;
            ConsumerSource = consumerSource;
            DefaultSigner = signer;
            // A client starts with a session key already in place, so the first request never
            // sends a null session header.
            StartSession();

            //Everytime a request is made, we must set the common metadata required by the service.
            BeforeRequest += ClientSideRestServiceClient_BeforeRequest;
        }

        /// <summary>
        /// Resets the metadata that uniquely identifies different service usage sessions.
        /// </summary>
        public void StartSession()
        {
            SessionKey = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Runs once per request. Data.Add is called for each header, so this assumes a fresh
        /// metadata bag per request; adding the same key twice to a dictionary would throw.
        /// </summary>
        private void ClientSideRestServiceClient_BeforeRequest(object sender, BeforeRequestEventArgs e)
        {
            // The token is read from the credentials on every request rather than cached at
            // construction.
            e.Request.Metadata.ContextIdentity = Credentials.GetFixedCredentials().Token;
            e.Request.Metadata.Data.Add("x-ads-ctx-tenant", ContextTenant);
            e.Request.Metadata.Data.Add("x-ads-consumer-src", ConsumerSource);
            e.Request.Metadata.Data.Add("x-ads-ctx-session", SessionKey);
            // A new correlation identifier per request, unlike the session key which is shared
            // across requests until StartSession is called again.
            e.Request.Metadata.Data.Add("x-ads-correlation-id", Guid.NewGuid().ToString());
        }
    }
}
