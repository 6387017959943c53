namespace Autodesk.Dorvanex.Net.Configuration
{
    /// <summary>
    /// Accessor class for HTTP group
    /// </summary>
    internal class NetSettings
    {
        /// <summary>
        /// Gets the HttpSection
        /// </summary>
        public static HttpSection Section
        {
            get
            {
                var section = Dorvanex.Configuration.Settings.GetSection<HttpSection>("httpSettings");
                // A missing httpSettings section yields an empty section, so callers get defaults
                // instead of null.
                return section == null ? new HttpSection() : section;
            }
        }
    }
}
