/*
 * Builds a Unity dependency-injection container for a derived factory. It registers types from a
 * named application configuration section when one exists, and otherwise uses the subclass's own
 * code-based defaults.
 */
using System.Configuration;

using Unity;
using Microsoft.Practices.Unity.Configuration;

using Autodesk.Dorvanex.Http;

namespace Autodesk.Dorvanex
{
    public abstract class FactoryBase
    {
        public abstract string DefaultUnitySectionName { get; }

        public UnityContainer Container { get; set; }

        /// <summary>
        /// Calls the subclass's DefaultUnitySectionName, and possibly LoadDefaultConfiguration,
        /// before the derived constructor body runs, so those overrides must not depend on fields
        /// that constructor sets.
        /// </summary>
        protected FactoryBase()
        {
            Container = new UnityContainer();
            Configure(Container);
        }

        public void Configure(UnityContainer container)
        {
            Configure(container, DefaultUnitySectionName);
        }

        public void Configure(UnityContainer container, string unitySectionName)
        {
            Guard.IsNull(container, "container");
            Guard.IsNullOrWhiteSpace(unitySectionName, "unitySectionName");

            // A missing section, or a section of another type, yields null through the as cast and
            // falls back to the code defaults.
            var config = ConfigurationManager.GetSection(unitySectionName) as UnityConfigurationSection;
            if(config != null)
            {
                container.LoadConfiguration(config);
            }
            else
            {
                LoadDefaultConfiguration(container);
            }
        }

        public abstract void LoadDefaultConfiguration(UnityContainer container);
    }
}
