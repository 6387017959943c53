/*
 * Declares an event type over EventBase whose payload carries a user id and a contact id.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;

namespace Autodesk.SmartMonkey.Events
{
    public class RemoveContactEventArgs
    {
        public string UserId { get; set; }

        public string ContactId { get; set; }
    }

    public class RemoveContactEvent : EventBase<RemoveContactEvent, RemoveContactEventArgs>
    {

    }
}
