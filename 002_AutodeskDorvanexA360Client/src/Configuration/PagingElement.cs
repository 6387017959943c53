using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    /// <summary>
    /// Configuration element giving the allowed page-size range and a fallback size.
    /// A360PageAggregator.FetchAll replaces any requested size outside LowerBound to UpperBound
    /// with Default.
    /// </summary>
    internal class PagingElement : ConfigurationElement
    {
        [ConfigurationProperty("upperBound", IsRequired = false, DefaultValue = "100")]
        public int UpperBound
        {
            get
            {
                return (int)this["upperBound"];
            }
        }

        [ConfigurationProperty("lowerBound", IsRequired = false, DefaultValue = "1")]
        public int LowerBound
        {
            get
            {
                return (int)this["lowerBound"];
            }
        }

        /// <summary>
        /// Default is not checked against the bounds here, so a configured default of 200 would
        /// still be used even when UpperBound is 100.
        /// </summary>
        [ConfigurationProperty("default", IsRequired = false, DefaultValue = "50")]
        public int Default
        {
            get
            {
                return (int)this["default"];
            }
        }
    }
}
