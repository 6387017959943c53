using Autodesk.Dorvanex.A360Client;
using Autodesk.Dorvanex.A360Client.ProjectClient;
using Autodesk.SmartMonkey.API.Impl;
using Autodesk.SmartMonkey.SDK;
using Autodesk.SmartMonkey.Service.Impl;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.SingleSignOn;
using Autodesk.SmartMonkey.Utility;
using Unity;
using Unity.Lifetime;

namespace Autodesk.SmartMonkey.API
{
    /// <summary>
    /// The panel's services, one instance of each per process, built by one Unity container: the project
    /// service through its injection constructor (the hub client signed by the cloud sign-in, the clients'
    /// adapter), the sign-in manager with the project service.
    /// </summary>
    public static class ServiceFactory
    {
        private static readonly UnityContainer s_container = CreateContainer();

        private static UnityContainer CreateContainer()
        {
            // The hub requests are signed by the cloud sign-in's session.
            OAuthHelper.Signer = ManageWebServiceUI.GetInstance().GetSignedUrl;
            var container = new UnityContainer();
            container.RegisterInstance<IA360Adapter>(ServiceClientFacade.GetA360Adapter());
            container.RegisterInstance<IProjectClient>(A360ClientFactory.CreateProjectClient(new ExternalCredentials(OAuthHelper.GetSignedUrl)));
            container.RegisterType<IProjectService, ProjectService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISignInManager, SignInManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IUserService, UserProfileService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAddonService, AddonService>(new ContainerControlledLifetimeManager());
            return container;
        }

        public static IAddonService CreateAddonService()
        {
            return s_container.Resolve<IAddonService>();
        }

        public static ISignInManager CreateSignInManager()
        {
            return s_container.Resolve<ISignInManager>();
        }

        public static IProjectService CreateProjectService()
        {
            return s_container.Resolve<IProjectService>();
        }

        public static IUserService CreateUserService()
        {
            return s_container.Resolve<IUserService>();
        }
    }
}
