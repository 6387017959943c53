/*
 * A payload for ActivePanelChangedEvent that holds one settable string, ActivePanel.
 */
namespace Autodesk.SmartMonkey.Events
{
    public class ActivePanelChangedEventArgs
    {
        public string ActivePanel
        {
            get;set;
        }
    }
}
