using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Practices.TransientFaultHandling;

namespace Autodesk.Dorvanex.Http
{
    /// <summary>
    ///     How the retry extensions retry a request: the strategy and its timing, the statuses handed back
    ///     at once without retrying, and the status ranges that count as transient.
    /// </summary>
    public class RetryOptions
    {
        /// <summary>
        ///     The status code classes.
        /// </summary>
        public enum StatusCodeRange
        {
            Informational1XX,
            Success2XX,
            Redirection3XX,
            ClientError4XX,
            ServerError5XX
        }

        private static RetryOptions _default;

        /// <summary>
        ///     No retry until a strategy is set; server errors count as transient.
        /// </summary>
        public RetryOptions()
        {
            RetryStrategyType = RetryStrategyType.None;
            StatusCodeExceptions = new HashSet<HttpStatusCode>();
            RetryOnRanges = new HashSet<StatusCodeRange> { StatusCodeRange.ServerError5XX };
        }

        /// <summary>
        ///     Exponential back off: <paramref name="retryCount"/> retries, each wait varied by
        ///     <paramref name="backoff"/> and kept between <paramref name="minBackoff"/> and <paramref name="maxBackoff"/>.
        /// </summary>
        public RetryOptions(int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan backoff) : this()
        {
            RetryStrategyType = RetryStrategyType.ExponentialBackoff;
            RetryCount = retryCount;
            MinBackoff = minBackoff;
            MaxBackoff = maxBackoff;
            Backoff = backoff;
        }

        /// <summary>
        ///     Retry 5 times, first retry delta 1s, exponential back off delta up to 4s per iteration, at most 60s between retries.
        /// </summary>
        public static RetryOptions DefaultExponential
        {
            get { return new RetryOptions(5, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(4)); }
        }

        /// <summary>
        ///     Retry 5 times, 1s apart.
        /// </summary>
        public static RetryOptions DefaultFixed
        {
            get
            {
                return new RetryOptions
                {
                    RetryStrategyType = RetryStrategyType.Fixed,
                    RetryCount = 5,
                    RetryInterval = TimeSpan.FromSeconds(1)
                };
            }
        }

        /// <summary>
        ///     The options of the overloads that take none: the default exponential ones unless the
        ///     application's configuration sets others.
        /// </summary>
        public static RetryOptions Default
        {
            get { return _default ?? DefaultExponential; }
            set { _default = value; }
        }

        public RetryStrategyType RetryStrategyType { get; set; }

        public int RetryCount { get; set; }

        public TimeSpan MinBackoff { get; set; }

        public TimeSpan MaxBackoff { get; set; }

        public TimeSpan Backoff { get; set; }

        public TimeSpan RetryInterval { get; set; }

        public TimeSpan RetryIncrement { get; set; }

        public bool FirstFastRetry { get; set; }

        /// <summary>
        ///     Unsuccessful statuses returned as they are, without retrying.
        /// </summary>
        public ICollection<HttpStatusCode> StatusCodeExceptions { get; private set; }

        /// <summary>
        ///     The status ranges retried when no <see cref="TransientErrorDetectionStrategy"/> is given.
        /// </summary>
        public ICollection<StatusCodeRange> RetryOnRanges { get; private set; }

        /// <summary>
        ///     Decides which failures are retried, in place of <see cref="RetryOnRanges"/>.
        /// </summary>
        public ITransientErrorDetectionStrategy TransientErrorDetectionStrategy { get; set; }
    }

    public enum RetryStrategyType
    {
        None,
        Fixed,
        Progressive,
        ExponentialBackoff
    }
}
