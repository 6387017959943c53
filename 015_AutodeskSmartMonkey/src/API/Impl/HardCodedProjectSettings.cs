/*
 * Holds two fixed format templates with numbered placeholders.
 */
namespace Autodesk.SmartMonkey.API.Impl
{
    internal static class HardCodedProjectSettings
    {
        public static readonly string UrlSchema = "{0}/portal/groups/{1}";
        /// <summary>
        /// Joins two values with a slash, so "a" and "b" give "a/b".
        /// </summary>
        public static readonly string CompositeIdTemplate = "{0}/{1}";
    }
}
