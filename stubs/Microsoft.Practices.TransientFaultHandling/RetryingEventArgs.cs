// Stand-in for Microsoft.Practices.TransientFaultHandling (the transient fault handling block,
// not served by NuGet). Raised by RetryPolicy, whose retries are done through Polly.
using System;

namespace Microsoft.Practices.TransientFaultHandling
{
    /// <summary>Describes a retry that is about to wait and then run again.</summary>
    public class RetryingEventArgs : EventArgs
    {
        public RetryingEventArgs(int currentRetryCount, TimeSpan delay, Exception lastException)
        {
            CurrentRetryCount = currentRetryCount;
            Delay = delay;
            LastException = lastException;
        }

        /// <summary>The number of the retry about to happen (1 for the first retry).</summary>
        public int CurrentRetryCount { get; }

        public TimeSpan Delay { get; }

        public Exception LastException { get; }
    }
}
