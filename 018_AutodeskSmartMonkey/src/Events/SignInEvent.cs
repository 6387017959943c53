
/*
 * Declares a sign-in event over EventBase whose payload is a user id.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class SignInEventArgs
    {
        public string UserId { get; set; }
    }

    public class SignInEvent : EventBase<SignInEvent, SignInEventArgs>
    {

    }
}
