/*
 * A payload with no data and a constructor that does nothing, so only the event's type carries
 * meaning.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class GotoTimeLineEventArgs
    {
        public GotoTimeLineEventArgs()
        {
         }
    }
}
