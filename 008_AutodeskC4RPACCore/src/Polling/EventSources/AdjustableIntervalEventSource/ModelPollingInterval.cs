namespace Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource
{
    /// <summary>
    /// Defines the set of acceptable PAC-to-PAS polling intervals
    /// </summary>
    public enum ModelPollingInterval
    {
        /// <summary>
        /// Each value is the interval in minutes. For example, (int)Every20mins is 20, so 20
        /// minutes between polls.
        /// </summary>
        Every2mins = 2,
        Every5mins = 5,
        Every10mins = 10,
        Every20mins = 20,
        Every60mins = 60
    }
}
