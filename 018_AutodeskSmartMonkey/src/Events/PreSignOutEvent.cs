namespace Autodesk.SmartMonkey.Events
{
    public class PreSignOutEvent : EventBase<PreSignOutEvent, PreSignOutEventArgs>
    {
    }

    public class PreSignOutEventArgs
    {
        /// <summary>
        /// Used to prevent keep login timer from running when we logout due to server cannot be connected.
        /// </summary>
        public bool isKeepHealthCheckTimer { get; set; }
    }
}
