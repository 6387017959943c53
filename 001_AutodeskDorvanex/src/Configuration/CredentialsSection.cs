/*
 * Maps the credentialsSettings section onto typed classes: the section holds a collection of named
 * entries, and each entry must carry both a key and a secret attribute.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    /// <summary>
    ///     <c>&lt;credentialsSettings&gt;&lt;credentials&gt;&lt;add name="" key="" secret="" /&gt;</c>
    /// </summary>
    public class CredentialsSection : ConfigurationSection
    {
        [ConfigurationProperty("credentials")]
        public CredentialsElementCollection Credentials
        {
            get { return (CredentialsElementCollection)this["credentials"]; }
        }
    }

    public class CredentialsElementCollection : NamedElementCollection<CredentialsElement>
    {
        /// <summary>
        /// Looks an entry up by its name attribute; a name with no entry gives null, so callers
        /// check before reading Key or Secret.
        /// </summary>
        public CredentialsElement GetCredentials(string name)
        {
            return Get(name);
        }
    }

    public class CredentialsElement : NamedElement
    {
        /// <summary>
        /// Required, so the configuration system rejects an entry without it when the section is
        /// read.
        /// </summary>
        [ConfigurationProperty("key", IsRequired = true)]
        public string Key
        {
            get { return (string)this["key"]; }
        }

        [ConfigurationProperty("secret", IsRequired = true)]
        public string Secret
        {
            get { return (string)this["secret"]; }
        }
    }
}
