using System.Collections.Generic;
using Autodesk.Dorvanex.Caching;
using Autodesk.Dorvanex.Diagnostics;
using Unity;
using Unity.Lifetime;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     The application-wide services: one Unity container shared by every part of the program, the
    ///     applications registered into it and the root execution context.
    /// </summary>
    public class ApplicationServices
    {
        /// <summary>
        ///     The single instance.
        /// </summary>
        public static ApplicationServices Instance { get; } = new ApplicationServices();

        /// <summary>
        ///     The root execution context over the instance's container.
        /// </summary>
        public static IExecutionContext Context { get; } = new ExecutionContext(Instance.Container);

        private ApplicationServices()
        {
            Container = new UnityContainer();
            // The default cache, so web service clients cache responses unless a caller registers another.
            Container.RegisterType<IObjectCache, MemoryObjectCache>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        ///     The shared container.
        /// </summary>
        public IUnityContainer Container { get; private set; }

        /// <summary>
        ///     The registered object cache.
        /// </summary>
        public IObjectCache GetObjectCache()
        {
            return Container.Resolve<IObjectCache>();
        }

        /// <summary>
        ///     Creates the application, initializes it with the properties and keeps it in the container.
        /// </summary>
        public void RegisterApplication<T>(IDictionary<string, object> properties) where T : IApplication
        {
            var application = Container.Resolve<T>();
            application.Initialize(properties);
            Container.RegisterInstance(application);
        }

        private class ExecutionContext : IExecutionContext
        {
            public ExecutionContext(IUnityContainer container)
            {
                Container = container;
            }

            public IUnityContainer Container { get; private set; }

            public IExecutionContext Current
            {
                get { return this; }
            }

            public IExecutionContext CreateChildContext()
            {
                return new ExecutionContext(Container.CreateChildContainer());
            }

            public ILog GetLogger()
            {
                return DiagnosticServices.GetLogger();
            }

            public LogItem GetNewLogItem()
            {
                return DiagnosticServices.GetNewDiagnosticItem();
            }
        }
    }
}
