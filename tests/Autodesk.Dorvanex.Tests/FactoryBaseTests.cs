/*
 * Checks FactoryBase with GreeterFactory, which names a Unity configuration section and a default
 * registration. The tests expect the container to be loaded from that section when it exists and
 * from LoadDefaultConfiguration when it does not.
 */
using Unity;
using Xunit;

namespace Autodesk.Dorvanex.Tests
{
    public interface IGreeter
    {
        string Greet();
    }

    public class ConfiguredGreeter : IGreeter
    {
        public string Greet() { return "configured"; }
    }

    public class DefaultGreeter : IGreeter
    {
        public string Greet() { return "default"; }
    }

    public class GreeterFactory : FactoryBase
    {
        private readonly string _section;

        public GreeterFactory(string section) { _section = section; }

        public override string DefaultUnitySectionName { get { return "unity-tests"; } }

        public override void LoadDefaultConfiguration(UnityContainer container)
        {
            // Used when the named section is absent, as the second test shows.
            container.RegisterType<IGreeter, DefaultGreeter>();
        }
    }

    public class FactoryBaseTests
    {
        [Fact]
        public void LoadsTheContainerFromTheConfigSection()
        {
            var factory = new GreeterFactory(null);

            Assert.Equal("configured", factory.Container.Resolve<IGreeter>().Greet());
            // The named "plain" registration is expected to come from the configuration section
            // and map to DefaultGreeter.
            Assert.Equal("default", factory.Container.Resolve<IGreeter>("plain").Greet());
        }

        [Fact]
        public void FallsBackToTheDefaultsWithoutASection()
        {
            var container = new UnityContainer();
            // Configuring with a missing section falls back to the defaults instead of failing.
            new GreeterFactory(null).Configure(container, "no-such-section");

            Assert.Equal("default", container.Resolve<IGreeter>().Greet());
        }
    }
}
