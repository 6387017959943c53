namespace Autodesk.Dorvanex.A360Client
{
    #region Using namespaces

    using System.Configuration;
    using Unity;
    using Unity.Lifetime;
    using Unity.Resolution;
    using Microsoft.Practices.Unity.Configuration;
    using Autodesk.Dorvanex.A360Client.ProjectClient;
    using Autodesk.Dorvanex.A360Client.UserClient;
    using Autodesk.Dorvanex.A360Client.DataClient;
    using Autodesk.Dorvanex.Http;
    using Autodesk.Dorvanex.A360Client.HubClient;

    #endregion

    /// <summary>
    /// A360 client factory class.
    /// </summary>
    public class A360ClientFactory
    {
        #region Private fields

        private static UnityContainer _container;

        #endregion

        #region Static constructor

        /// <summary>
        /// Initializesall of the static fields before the class was initialized.
        /// </summary>
        static A360ClientFactory()
        {
            // The static constructor runs once, before the first factory call, so every Create
            // method sees a container that is already configured.
            _container = new UnityContainer();
            Configure(_container);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Configures the factory to use the specified container.
        /// </summary>
        /// <param name="container">The container to use.</param>
        public static void Configure(UnityContainer container)
        {
            // The config section wins outright: when it is present, the defaults are never
            // registered, so that section must map all four client interfaces itself.
            var unityConfigSection = ConfigurationManager.GetSection("dorvanex.a360client.unity") as UnityConfigurationSection;
            if (unityConfigSection != null)
            {
                container.LoadConfiguration(unityConfigSection);
                return;
            }

            // Reached only when the application config has no section under this name.
            LoadDefaultConfiguration(container);
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the container to use for the factory.
        /// </summary>
        public static UnityContainer Containter
        {
            get
            {
                return _container;
            }

            set
            {
                // Rejects null, so Create calls never see a null container. A container set here
                // is used as given and is not passed through Configure.
                Guard.IsNull(value, "value");
                _container = value;
            }
        }
        #endregion


        #region Public methods

        /// <summary>
        /// Create project client.
        /// </summary>
        /// <param name="credentials">Two-legged credentials of the user.</param>
        /// <returns></returns>
        public static IProjectClient CreateProjectClient(A360Credentials credentials)
        {
            // The override name must match the constructor parameter name "credentials"; renaming
            // that parameter in a client breaks resolution.
            return _container.Resolve<IProjectClient>(new ParameterOverride("credentials", credentials));
        }

        /// <summary>
        /// Create user client.
        /// </summary>
        /// <param name="credentials">Two-legged credentials of the user.</param>
        /// <returns></returns>
        public static IUserClient CreateUserClient(A360Credentials credentials)
        {
            return _container.Resolve<IUserClient>(new ParameterOverride("credentials", credentials));
        }

        /// <summary>
        /// Create data client.
        /// </summary>
        /// <param name="credentials">Two-legged credentials of the user.</param>
        /// <returns></returns>
        public static IDataClient CreateDataClient(A360Credentials credentials)
        {
            return _container.Resolve<IDataClient>(new ParameterOverride("credentials", credentials));
        }

        /// <summary>
        /// Resolves the hub client through the same "credentials" parameter override as the other
        /// Create methods.
        /// </summary>
        public static IHubClient CreateHubClient(A360Credentials credentials)
        {
            return _container.Resolve<IHubClient>(new ParameterOverride("credentials", credentials));
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Loads the default configuration.
        /// </summary>
        /// <param name="container">The container to load the default configuration in.</param>
        private static void LoadDefaultConfiguration(UnityContainer container)
        {
            // Transient lifetime builds a new instance on every Create call, so each client is
            // built from the credentials passed to that call.
            container.RegisterType<IProjectClient, ProjectClient.ProjectClient>(new TransientLifetimeManager());
            container.RegisterType<IUserClient, UserClient.UserClient>(new TransientLifetimeManager());
            container.RegisterType<IDataClient, DataClient.DataClient>(new TransientLifetimeManager());
            container.RegisterType<IHubClient, HubClient.HubClient>(new TransientLifetimeManager());
        }
        #endregion
    }
}
