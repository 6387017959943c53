using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Service.Interface;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Service.Impl
{
    /// <summary>
    /// Kinds of message shown by the add-in; NONE stands for no kind.
    /// </summary>
    public enum MessageType
    {
        CHAT,
        ACTIVITY,
        ACTIVITY_ACTIVE_MODEL,
        ACTIVITY_ACTIVE_PROJECT,
        NOTIFICATION,
        NONE
    }
}
