using System;
using Autodesk.Dorvanex.Caching;
using Autodesk.Dorvanex.Diagnostics;
using Unity;

namespace Autodesk.Dorvanex.Net
{
    /// <summary>
    /// Provides a base class that can be used to create concrete
    /// web service client implementations for specific services.
    /// </summary>
    public abstract class WebServiceClient : IWebServiceClient, IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceClient"/> class.
        /// </summary>
        /// <param name="config">The configuration for the web service.</param>
        /// <param name="credentials">The credentials for authenticating with the web service.</param>
        protected WebServiceClient(IWebServiceClientConfig config, IWebServiceCredentials credentials)
        {
            Guard.IsNull(config, "config");
            Guard.IsNull(credentials, "credentials");

            Configuration = config;
            Credentials = credentials;
            DefaultSigner = new NullRequestSigner();
            // This entry carries no identity or tenant; only ResetLogItem adds those tags.
            LogItem = DiagnosticServices.GetNewDiagnosticItem();
            // The cache is fetched only when the container has an IObjectCache registration;
            // otherwise ObjectCache stays null and callers must allow for that.
            if (ApplicationServices.Instance.Container.IsRegistered<IObjectCache>())
            {
                ObjectCache = ApplicationServices.Instance.GetObjectCache();
            }
            // Virtual call from the base constructor: an override runs before the derived
            // constructor body, so fields set there are still unassigned.
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceClient"/> 
        /// class using <see cref="NullCredentials"/>.
        /// </summary>
        /// <param name="config">The configuration.</param>
        protected WebServiceClient(IWebServiceClientConfig config) : this(config, new NullCredentials()) { }

        public LogItem LogItem { get; set; }
        public IObjectCache ObjectCache { get; set; }

        /// <summary>
        /// Occurs before a request is sent to the web service.
        /// </summary>
        public event EventHandler<BeforeRequestEventArgs> BeforeRequest;

        /// <summary>
        /// Occurs after a response has been received from the web service.
        /// </summary>
        public event EventHandler<AfterResponseEventArgs> AfterResponse;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected virtual void Initialize() { }

        /// <summary>
        /// Resets the log item.
        /// </summary>
        protected virtual void ResetLogItem()
        {
            LogItem = DiagnosticServices.GetNewDiagnosticItem();
            // A null, empty or whitespace token leaves the identity unset; the tenant is set in
            // every case.
            if (!string.IsNullOrWhiteSpace(Credentials.GetFixedCredentials().Token))
            {
                LogItem.SetContextIdentity(Credentials.GetFixedCredentials().Token);
            }
            LogItem.SetContextTenant(Configuration.ServiceName);
        }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        protected IWebServiceClientConfig Configuration { get; set; }

        /// <summary>
        /// Gets or sets the credentials.
        /// </summary>
        protected IWebServiceCredentials Credentials { get; set; }

        protected IWebServiceRequestSigner DefaultSigner { get; set; }

        protected virtual void OnRaiseBeforeRequestEvent(WebServiceRequest request)
        {
            // Copying the delegate to a local means a handler removed by another thread between
            // the null check and the call cannot cause a NullReferenceException.
            var handler = BeforeRequest;
            if (handler != null)
            {
                var e = new BeforeRequestEventArgs(request);
                handler(this, e);
            }
        }

        protected virtual void OnRaiseAfterResponseEvent(WebServiceResponse response)
        {
            // Same local copy as in OnRaiseBeforeRequestEvent, for the same reason.
            var handler = AfterResponse;
            if (handler != null)
            {
                var e = new AfterResponseEventArgs(response);
                handler(this, e);
            }
        }

        /// <summary>
        /// Releases all resource used by this instance.
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release
        /// only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls run this body only once.
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
