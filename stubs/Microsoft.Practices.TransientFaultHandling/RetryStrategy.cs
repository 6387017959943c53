// Stand-in for Microsoft.Practices.TransientFaultHandling (the transient fault handling block,
// not served by NuGet). The strategies only compute delays; the retries themselves are done
// through Polly in RetryPolicy.
using System;

namespace Microsoft.Practices.TransientFaultHandling
{
    /// <summary>How many times to retry and how long to wait before each retry.</summary>
    public abstract class RetryStrategy
    {
        protected RetryStrategy(string name, int retryCount, bool firstFastRetry)
        {
            Name = name;
            RetryCount = retryCount;
            FirstFastRetry = firstFastRetry;
        }

        public string Name { get; }

        /// <summary>Number of retries after the first attempt; zero means a single attempt.</summary>
        public int RetryCount { get; }

        /// <summary>When true, the first retry happens at once.</summary>
        public bool FirstFastRetry { get; }

        /// <summary>The wait before retry number <paramref name="retryNumber"/> (1-based).</summary>
        public TimeSpan GetDelay(int retryNumber)
        {
            return FirstFastRetry && retryNumber == 1 ? TimeSpan.Zero : ComputeDelay(retryNumber);
        }

        protected abstract TimeSpan ComputeDelay(int retryNumber);
    }

    /// <summary>Waits min + delta * (2^(n-1) - 1) before retry n, never more than max.</summary>
    public class ExponentialBackoff : RetryStrategy
    {
        private readonly TimeSpan _minBackoff;
        private readonly TimeSpan _maxBackoff;
        private readonly TimeSpan _deltaBackoff;

        public ExponentialBackoff(string name, int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff, bool firstFastRetry)
            : base(name, retryCount, firstFastRetry)
        {
            _minBackoff = minBackoff;
            _maxBackoff = maxBackoff;
            _deltaBackoff = deltaBackoff;
        }

        protected override TimeSpan ComputeDelay(int retryNumber)
        {
            // Worked in double so that a large retry number stops at max instead of overflowing.
            double ticks = _minBackoff.Ticks + _deltaBackoff.Ticks * (Math.Pow(2, retryNumber - 1) - 1);
            return ticks >= _maxBackoff.Ticks ? _maxBackoff : TimeSpan.FromTicks((long)ticks);
        }
    }

    /// <summary>Waits the same interval before every retry.</summary>
    public class FixedInterval : RetryStrategy
    {
        private readonly TimeSpan _retryInterval;

        public FixedInterval(string name, int retryCount, TimeSpan retryInterval, bool firstFastRetry)
            : base(name, retryCount, firstFastRetry)
        {
            _retryInterval = retryInterval;
        }

        protected override TimeSpan ComputeDelay(int retryNumber) => _retryInterval;
    }

    /// <summary>Waits initial + increment * (n - 1) before retry n (1s and 2s give 1s, 3s, 5s).</summary>
    public class Incremental : RetryStrategy
    {
        private readonly TimeSpan _initialInterval;
        private readonly TimeSpan _increment;

        public Incremental(int retryCount, TimeSpan initialInterval, TimeSpan increment)
            : this(null, retryCount, initialInterval, increment, false)
        {
        }

        public Incremental(string name, int retryCount, TimeSpan initialInterval, TimeSpan increment, bool firstFastRetry)
            : base(name, retryCount, firstFastRetry)
        {
            _initialInterval = initialInterval;
            _increment = increment;
        }

        protected override TimeSpan ComputeDelay(int retryNumber)
        {
            return _initialInterval + TimeSpan.FromTicks(_increment.Ticks * (retryNumber - 1));
        }
    }
}
