
/*
 * Lists kinds of version update; OutOfDate is the only member and so the default.
 */
namespace Autodesk.SmartMonkey.Events
{
    public enum VersionUpdateType
    {
        OutOfDate
    }

}
