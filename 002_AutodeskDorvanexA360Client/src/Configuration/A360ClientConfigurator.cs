/*
 * Loads the "dorvanex.a360client" configuration section on first access and caches it in a static
 * field. When that section is absent, a newly constructed section is used instead, so its
 * properties fall back to their declared defaults.
 */
using System.Configuration;

namespace Autodesk.Dorvanex.A360Client.Configuration
{
    internal class A360ClientConfigurator
    {
        private static A360ClientSection _section = null;
        public static A360ClientSection Section
        {
            get
            {
                if (_section == null)
                {
                    _section = ConfigurationManager.GetSection("dorvanex.a360client") as A360ClientSection ?? new A360ClientSection();
                }
                return _section;
            }
        }
    }
}
