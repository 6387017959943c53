namespace Autodesk.C4R.PAC.Core.Polling
{
    /// <summary>
    /// Defines current polling status.
    /// </summary>
    public enum PollingStatus
    {
        /// <summary>
        /// No client is subscribed, so there is no result to act on.
        /// </summary>
        NotSubscribed,      // no polling client subscribed
        /// <summary>
        /// Events are pending, so a fetch is warranted.
        /// </summary>
        EventsPresent,      // something is indeed there
        /// <summary>
        /// Subscribed, but there is no new activity.
        /// </summary>
        EventsAbsent        // nothing is there   
    }
}
