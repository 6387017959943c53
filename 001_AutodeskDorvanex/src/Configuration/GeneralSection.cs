/*
 * Maps the generalSettings section onto typed classes: a collection of named constants, each
 * carrying a required string value that can only be read, not set, through this class.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.Configuration
{
    /// <summary>
    ///     <c>&lt;generalSettings&gt;&lt;constants&gt;&lt;add name="" value="" /&gt;</c>
    /// </summary>
    public class GeneralSection : ConfigurationSection
    {
        [ConfigurationProperty("constants")]
        public ConstantElementCollection Constants
        {
            get { return (ConstantElementCollection)this["constants"]; }
        }
    }

    public class ConstantElementCollection : NamedElementCollection<ConstantElement>
    {
        /// <summary>
        /// Looks a constant up by name; a missing name gives null, so callers check before reading
        /// Value.
        /// </summary>
        public ConstantElement GetConstant(string name)
        {
            return Get(name);
        }
    }

    public class ConstantElement : NamedElement
    {
        /// <summary>
        /// Has no setter, so the value comes from the configuration file alone.
        /// </summary>
        [ConfigurationProperty("value", IsRequired = true)]
        public string Value
        {
            get { return (string)this["value"]; }
        }
    }
}
