
/*
 * Declares a sign-out event over EventBase whose payload is a user id.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class SignOutEventArgs
    {
        public string UserId { get; set; }
    }

    public class SignOutEvent : EventBase<SignOutEvent, SignOutEventArgs>
    {

    }
}
