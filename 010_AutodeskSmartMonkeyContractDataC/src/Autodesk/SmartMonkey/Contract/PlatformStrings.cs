/*
 * Supplies the XML namespace string that the data contract attributes reference.
 */
namespace Autodesk.SmartMonkey.Contract
{
    internal static class PlatformStrings
    {
        public const string ContractNamespace = "http://www.autodesk.com/acrd2.0/smartmonkey/";
    }
}
