// Stand-in for Microsoft.Practices.Unity.Configuration (Unity's configuration-file support,
// not served by NuGet): applies a UnityConfigurationSection to a Unity 5 container.
using System;
using Unity;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>Loads the mappings of a configuration section into a container.</summary>
    public static class UnityContainerConfigurationExtensions
    {
        public static IUnityContainer LoadConfiguration(this IUnityContainer container, UnityConfigurationSection section)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            if (section == null) throw new ArgumentNullException(nameof(section));

            foreach (var registration in section.Registrations)
            {
                Type from = Type.GetType(registration.TypeName, throwOnError: true);
                Type to = registration.MapToName == null ? from : Type.GetType(registration.MapToName, throwOnError: true);
                container.RegisterType(from, to, registration.Name);
            }

            return container;
        }
    }
}
