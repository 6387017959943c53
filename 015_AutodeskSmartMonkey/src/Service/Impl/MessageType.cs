using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Service.Interface;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Service.Impl
{
    /// <summary>
    /// Kinds of message shown by the add-in; NONE stands for no kind. The push frame's Head carries these
    /// names. Other names of the same kinds: CHAT also NewMessage; NOTIFICATION also NotificationMessage;
    /// ACTIVITY_ACTIVE_MODEL also PollActivityMeMessage; ACTIVITY_ACTIVE_PROJECT also PollActivityProjectMessage.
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
