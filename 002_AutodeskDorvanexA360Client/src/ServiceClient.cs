namespace Autodesk.Dorvanex.A360Client
{
    #region Using namespaces
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Autodesk.Dorvanex.A360Client.Utilities;
    using Autodesk.Dorvanex.Http;
    using Autodesk.Dorvanex.Logging;

    #endregion

    /// <summary>
    /// Represents a service client.
    /// </summary>
    public abstract class ServiceClient
    {
        #region Protected readonly fields

        /// <summary>
        /// The logger for the Service Client.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Private fields

        /// <summary>
        /// The underlying transport of the Service Client.
        /// </summary>
        private HttpClient _client;

        #endregion

        #region Protected constructors

        /// <summary>
        /// Initializes a new instance of the ServiceClient class.
        /// </summary>
        /// <param name="credentials">The authorization of the Service Client while communicating with the service.</param>
        public ServiceClient(A360Credentials credentials)
        {
            // Checked before Initialize runs, so a derived Initialize override can rely on
            // Credentials being set.
            Guard.IsNull(credentials, "credentials");

            this.Credentials = credentials;

            // A virtual call from the base constructor: an override runs before the derived
            // constructor body, so it must not use fields that body assigns.
            this.Initialize();
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Initializes the Service Client.
        /// </summary>
        protected virtual void Initialize()
        {
            // Each client instance gets its own HttpClient.
            this._client = new HttpClient();
        }
        #endregion

        #region Protected properties

        /// <summary>
        /// Gets or sets the authorization of the Service Client while communicating with the service.
        /// </summary>
        protected A360Credentials Credentials
        {
            get; set;
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Send a service request with configuration parameters and generate service reponse as publish result.
        /// </summary>
        /// <typeparam name="T">Service reponse</typeparam>
        /// <param name="request"> The service request.</param>
        /// <param name="cancellationToken"> A cancellation token that can be used to cancel work.</param>
        /// <remarks> The cancellation is optional in current implementation and hence user can acknowledge the information from IsCancellationRequested property after completion of each async method.</remarks> 
        /// <returns>The response of the service request.</returns>
        protected async Task<T> SendAsync<T>(ServiceRequest request, CancellationToken cancellationToken) where T : ServiceResponse
        {
            try
            {
                var uri = request.GetEndpoint();
                // A factory rather than one message, because an HttpRequestMessage cannot be sent
                // twice; each retry builds and signs a new message.
                Func<HttpRequestMessage> requestMessageFunc = () =>
                {
                    var message = new HttpRequestMessage(request.Method, uri);

                    // The signature is computed per attempt from the endpoint and the method name,
                    // so every retry carries a fresh OAuth value.
                    message.Headers.Authorization = new AuthenticationHeaderValue("OAuth",
                        this.Credentials.SignRequest(uri, request.Method.ToString()));

                    request.MarshallRequest(message);

                    return message;
                };

                // ConfigureAwait(false) keeps the continuation off the caller's synchronization
                // context, which helps avoid deadlocks when callers block on the task.
                var response = await _client.SendWithRetryAsync(requestMessageFunc, request.RetryOptions, cancellationToken).ConfigureAwait(false);

                // Needs T to have a public parameterless constructor; without one this throws at
                // runtime, and that exception is logged and rethrown below.
                var result = Activator.CreateInstance<T>();

                result.MarshalResponse(response);

                return result;
            }
            catch (Exception ex)
            {
                // Failures from building the endpoint, from sending and from marshalling the
                // response are all logged here.
                Log.Error(LogUtility.RequestToString(request, ex, "A360ClientSDK"), ex);

                // Let the consumer handle the exception.
                throw;
            }
        }
        #endregion
    }
}
