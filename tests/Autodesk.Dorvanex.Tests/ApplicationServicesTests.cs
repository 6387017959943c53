/*
 * Checks ApplicationServices and its shared container. Registering an application hands it its
 * properties, and the default object cache stores values, expires them and stays a single
 * instance. Child contexts get their own container, which still sees the parent's registrations.
 * RecordingApplication keeps the dictionary it is initialized with.
 */
using System;
using System.Collections.Generic;
using Autodesk.Dorvanex.Caching;
using Unity;
using Xunit;

namespace Autodesk.Dorvanex.Tests
{
    public class RecordingApplication : IApplication
    {
        public IDictionary<string, object> Properties;

        public void Initialize(IDictionary<string, object> properties)
        {
            // Keeps the reference itself, so the test can check that the very same dictionary was
            // passed in.
            Properties = properties;
        }
    }

    public class ApplicationServicesTests
    {
        [Fact]
        public void RegisterApplicationInitializesIt()
        {
            var properties = new Dictionary<string, object> { { "context_tenant", "tests" } };

            ApplicationServices.Instance.RegisterApplication<RecordingApplication>(properties);

            var application = ApplicationServices.Instance.Container.Resolve<RecordingApplication>();
            Assert.Same(properties, application.Properties);
        }

        [Fact]
        public void TheDefaultCacheKeepsValuesUntilTheyExpire()
        {
            var cache = ApplicationServices.Instance.GetObjectCache();
            cache.Set("kept", new byte[] { 1 }, TimeSpan.FromMinutes(1));
            // A negative lifetime makes the entry expired as soon as it is stored.
            cache.Set("gone", "x", TimeSpan.FromMilliseconds(-1));

            Assert.Equal(new byte[] { 1 }, cache.Get<byte[]>("kept"));
            // A value stored as another type is expected to read as null rather than throw.
            Assert.Null(cache.Get<string>("kept"));
            Assert.Null(cache.Get<string>("gone"));
            Assert.Same(cache, ApplicationServices.Instance.GetObjectCache());
        }

        [Fact]
        public void ChildContextsHaveChildContainers()
        {
            var child = ApplicationServices.Context.CreateChildContext();
            child.Container.RegisterInstance("child-only", "value");

            // The child sees registrations made on the parent; the next line checks that the
            // reverse does not hold.
            Assert.True(child.Container.IsRegistered<IObjectCache>());
            Assert.False(ApplicationServices.Context.Container.IsRegistered<string>("child-only"));
            Assert.Same(child, child.Current);
            Assert.NotNull(child.GetNewLogItem());
        }
    }
}
