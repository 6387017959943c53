// Stand-in for Microsoft.Practices.Unity.Configuration (Unity's configuration-file support,
// not served by NuGet): applies a UnityConfigurationSection to a Unity 5 container.
using System;
using Unity;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>Loads the mappings of a configuration section into a container.</summary>
    public static class UnityContainerConfigurationExtensions
    {
        /// <summary>Registers each listed type as its mapTo type (itself when there is none) under its name.</summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container, UnityConfigurationSection section)
        {
            foreach (var registration in section.Registrations)
            {
                Type from = Type.GetType(registration.GetAttribute("type"), true);
                string mapTo = registration.GetAttribute("mapTo");
                string name = registration.GetAttribute("name");
                container.RegisterType(from, mapTo.Length == 0 ? from : Type.GetType(mapTo, true), name.Length == 0 ? null : name);
            }

            return container;
        }
    }
}
