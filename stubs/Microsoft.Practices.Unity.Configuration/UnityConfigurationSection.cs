// Stand-in for Microsoft.Practices.Unity.Configuration (Unity's configuration-file support,
// not served by NuGet). Reads only what this program's .config files use: one <container>
// holding <register type="..." mapTo="..." name="..."/> elements.
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>A configuration section listing type mappings for a Unity container.</summary>
    public class UnityConfigurationSection : ConfigurationSection
    {
        /// <summary>The &lt;register&gt; elements read from the section, in file order.</summary>
        internal List<XmlElement> Registrations { get; } = new List<XmlElement>();

        protected override void DeserializeSection(XmlReader reader)
        {
            reader.MoveToContent();
            var section = (XmlElement)new XmlDocument().ReadNode(reader);
            foreach (XmlElement register in section.SelectNodes("container/register"))
            {
                Registrations.Add(register);
            }
        }
    }
}
