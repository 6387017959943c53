// Stand-in for Microsoft.Practices.Unity.Configuration (Unity's configuration-file support,
// not served by NuGet). Reads only what this program's .config files use: one <container>
// holding <register type="..." mapTo="..." name="..."/> elements.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>A configuration section listing type mappings for a Unity container.</summary>
    public class UnityConfigurationSection : ConfigurationSection
    {
        private readonly List<TypeRegistration> _registrations = new List<TypeRegistration>();

        /// <summary>The mappings read from the section, in file order.</summary>
        internal IList<TypeRegistration> Registrations => _registrations;

        protected override void DeserializeSection(XmlReader reader)
        {
            _registrations.Clear();

            // The reader may start before the section element or on it.
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                throw new ConfigurationErrorsException("The unity section is not an XML element.");
            }

            var document = new XmlDocument();
            var section = (XmlElement)document.ReadNode(reader);

            bool containerSeen = false;
            foreach (XmlNode child in section.ChildNodes)
            {
                if (!(child is XmlElement element))
                {
                    continue; // whitespace and comments
                }

                if (element.Name != "container")
                {
                    throw new ConfigurationErrorsException($"Unexpected element <{element.Name}> in the unity section; only <container> is supported.");
                }

                if (containerSeen)
                {
                    throw new ConfigurationErrorsException("The unity section holds more than one <container> element; only one is supported.");
                }

                containerSeen = true;
                ReadContainer(element);
            }
        }

        private void ReadContainer(XmlElement container)
        {
            foreach (XmlNode child in container.ChildNodes)
            {
                if (!(child is XmlElement element))
                {
                    continue;
                }

                if (element.Name != "register")
                {
                    throw new ConfigurationErrorsException($"Unexpected element <{element.Name}> in <container>; only <register> is supported.");
                }

                if (element.HasChildNodes)
                {
                    foreach (XmlNode inner in element.ChildNodes)
                    {
                        if (inner is XmlElement innerElement)
                        {
                            throw new ConfigurationErrorsException($"Unexpected element <{innerElement.Name}> in <register>; it takes attributes only.");
                        }
                    }
                }

                string type = Attribute(element, "type");
                if (type == null)
                {
                    throw new ConfigurationErrorsException("A <register> element has no type attribute.");
                }

                _registrations.Add(new TypeRegistration(type, Attribute(element, "mapTo"), Attribute(element, "name")));
            }
        }

        /// <summary>The trimmed attribute value, or null when it is absent or empty.</summary>
        private static string Attribute(XmlElement element, string name)
        {
            var attribute = element.GetAttributeNode(name);
            if (attribute == null)
            {
                return null;
            }

            string value = attribute.Value.Trim();
            return value.Length == 0 ? null : value;
        }
    }

    /// <summary>One &lt;register&gt; element: type names as written, resolved when loaded.</summary>
    internal sealed class TypeRegistration
    {
        public TypeRegistration(string typeName, string mapToName, string name)
        {
            TypeName = typeName;
            MapToName = mapToName;
            Name = name;
        }

        public string TypeName { get; }

        /// <summary>Null when the type is registered as itself.</summary>
        public string MapToName { get; }

        /// <summary>Null for the default (unnamed) registration.</summary>
        public string Name { get; }
    }
}
