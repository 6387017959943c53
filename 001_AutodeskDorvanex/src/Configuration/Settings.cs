using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    /// <summary>
    ///     The framework's sections of the application's .config file:
    ///     <c>endpointSettings</c>, <c>credentialsSettings</c> and <c>generalSettings</c>.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        ///     The named section, or null when the file has none of that type.
        /// </summary>
        public static T GetSection<T>(string name) where T : ConfigurationSection
        {
            return ConfigurationManager.GetSection(name) as T;
        }

        public static EndpointSection EndpointSettings
        {
            get { return GetSection<EndpointSection>("endpointSettings") ?? new EndpointSection(); }
        }

        public static CredentialsSection CredentialsSettings
        {
            get { return GetSection<CredentialsSection>("credentialsSettings") ?? new CredentialsSection(); }
        }

        public static GeneralSection GeneralSettings
        {
            get { return GetSection<GeneralSection>("generalSettings") ?? new GeneralSection(); }
        }
    }

    /// <summary>
    ///     A collection of elements keyed by their name; a lookup of a missing name gives null.
    /// </summary>
    public class NamedElementCollection<T> : ConfigurationElementCollection where T : NamedElement, new()
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((T)element).Name;
        }

        protected T Get(string name)
        {
            return (T)BaseGet(name);
        }
    }

    public class NamedElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }
    }
}
