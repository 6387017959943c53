/*
 * Configuration element with one optional integer attribute, max.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    internal class ConcurrencyElement : ConfigurationElement
    {
        /// <summary>
        /// The string default "1" is converted to the int property type, so an unset max reads as
        /// 1.
        /// </summary>
        [ConfigurationProperty("max", IsRequired = false, DefaultValue = "1")]
        public int Max
        {
            get
            {
                return (int)this["max"];
            }
        }
    }
}
