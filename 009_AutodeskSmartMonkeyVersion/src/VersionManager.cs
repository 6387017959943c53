using System;

namespace Autodesk.SmartMonkey.Version
{
    public class VersionManager
    {
        public static System.Version GetClientVersion()
        {
            // System.Version parses four dotted parts as major, minor, build, revision; here build
            // is 0, revision 13.
            System.Version version = new System.Version("1.0.0.13");
            return version;
        }

        /// <summary>
        /// Each time, cache format change, this version number must be incremented.
        /// </summary>
        public static int GetCacheVersion()
        {
            return 22;
        }
    }
}
