/*
 * Maps the endpointSettings section onto typed classes: a collection of named endpoints, each
 * giving scheme, host, port and path. Only the host is required, and the rest fall back to
 * defaults. Unlike the other sections' elements, these properties also have setters, so code can
 * change an endpoint after it is read.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    /// <summary>
    ///     <c>&lt;endpointSettings&gt;&lt;endpoints&gt;&lt;add name="" scheme="" host="" port="" path="" /&gt;</c>
    /// </summary>
    public class EndpointSection : ConfigurationSection
    {
        [ConfigurationProperty("endpoints")]
        public EndpointElementCollection Endpoints
        {
            get { return (EndpointElementCollection)this["endpoints"]; }
        }
    }

    public class EndpointElementCollection : NamedElementCollection<EndpointElement>
    {
        /// <summary>
        /// Gives null for a name with no entry.
        /// </summary>
        public EndpointElement GetEndpoint(string name)
        {
            return Get(name);
        }
    }

    /// <summary>
    ///     A service endpoint; a port of -1 means the scheme's default port.
    /// </summary>
    public class EndpointElement : NamedElement
    {
        /// <summary>
        /// Left out of the file, the scheme reads as https.
        /// </summary>
        [ConfigurationProperty("scheme", DefaultValue = "https")]
        public string Scheme
        {
            get { return (string)this["scheme"]; }
            set { this["scheme"] = value; }
        }

        [ConfigurationProperty("host", IsRequired = true)]
        public string Host
        {
            get { return (string)this["host"]; }
            set { this["host"] = value; }
        }

        /// <summary>
        /// Left out of the file, the port reads as -1 rather than a real port number.
        /// </summary>
        [ConfigurationProperty("port", DefaultValue = -1)]
        public int Port
        {
            get { return (int)this["port"]; }
            set { this["port"] = value; }
        }

        /// <summary>
        /// Left out of the file, the path reads as an empty string, never null.
        /// </summary>
        [ConfigurationProperty("path", DefaultValue = "")]
        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }
    }
}
