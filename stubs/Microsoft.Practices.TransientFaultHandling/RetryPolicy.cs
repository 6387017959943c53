// Stand-in for Microsoft.Practices.TransientFaultHandling (the transient fault handling block,
// not served by NuGet). The retries are done through Polly: a RetryPolicy pairs a detection
// strategy (which exceptions to retry) with a retry strategy (how often and how long to wait).
using System;
using System.Threading;
using System.Threading.Tasks;
using Polly;

namespace Microsoft.Practices.TransientFaultHandling
{
    /// <summary>Runs an action again when it fails with a transient exception.</summary>
    public class RetryPolicy
    {
        private static readonly RetryPolicy noRetry = new RetryPolicy(
            new NeverTransientErrorDetectionStrategy(),
            new FixedInterval(null, 0, TimeSpan.Zero, false));

        private static readonly RetryPolicy defaultFixed = new RetryPolicy(
            new CatchAllTransientErrorDetectionStrategy(),
            new FixedInterval(null, 10, TimeSpan.FromSeconds(1), false));

        private static readonly RetryPolicy defaultProgressive = new RetryPolicy(
            new CatchAllTransientErrorDetectionStrategy(),
            new Incremental(null, 10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1), false));

        private static readonly RetryPolicy defaultExponential = new RetryPolicy(
            new CatchAllTransientErrorDetectionStrategy(),
            new ExponentialBackoff(null, 10, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(10), false));

        private readonly AsyncPolicy _asyncPolicy;
        private readonly ISyncPolicy _syncPolicy;

        public RetryPolicy(ITransientErrorDetectionStrategy errorDetectionStrategy, RetryStrategy retryStrategy)
        {
            ErrorDetectionStrategy = errorDetectionStrategy ?? throw new ArgumentNullException(nameof(errorDetectionStrategy));
            RetryStrategy = retryStrategy ?? throw new ArgumentNullException(nameof(retryStrategy));

            // Polly calls onRetry before it sleeps, with the 1-based retry number.
            _asyncPolicy = Policy
                .Handle<Exception>(IsTransient)
                .WaitAndRetryAsync(retryStrategy.RetryCount, retryStrategy.GetDelay, OnRetry);
            _syncPolicy = Policy
                .Handle<Exception>(IsTransient)
                .WaitAndRetry(retryStrategy.RetryCount, retryStrategy.GetDelay, OnRetry);
        }

        /// <summary>Never retries: no exception is transient.</summary>
        public static RetryPolicy NoRetry => noRetry;

        /// <summary>Every exception is transient; 10 retries, 1 s apart.</summary>
        public static RetryPolicy DefaultFixed => defaultFixed;

        /// <summary>Every exception is transient; 10 retries, waits 1 s, 2 s, 3 s, ...</summary>
        public static RetryPolicy DefaultProgressive => defaultProgressive;

        /// <summary>Every exception is transient; 10 retries, waits from 1 s to 30 s, delta 10 s.</summary>
        public static RetryPolicy DefaultExponential => defaultExponential;

        public ITransientErrorDetectionStrategy ErrorDetectionStrategy { get; }

        public RetryStrategy RetryStrategy { get; }

        /// <summary>Raised before each wait that precedes a retry.</summary>
        public event EventHandler<RetryingEventArgs> Retrying;

        /// <summary>
        /// Runs <paramref name="taskFunc"/>, running it again after the strategy's delay while it
        /// throws a transient exception and retries are left. The last exception is rethrown as is.
        /// </summary>
        public Task<TResult> ExecuteAsync<TResult>(Func<Task<TResult>> taskFunc, CancellationToken cancellationToken)
        {
            if (taskFunc == null) throw new ArgumentNullException(nameof(taskFunc));
            return _asyncPolicy.ExecuteAsync(ct => taskFunc(), cancellationToken, continueOnCapturedContext: false);
        }

        /// <summary>Runs <paramref name="action"/> with the same retry rules, synchronously.</summary>
        public void ExecuteAction(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            _syncPolicy.Execute(action);
        }

        private bool IsTransient(Exception ex) => ErrorDetectionStrategy.IsTransient(ex);

        private void OnRetry(Exception exception, TimeSpan delay, int retryNumber, Context context)
        {
            Retrying?.Invoke(this, new RetryingEventArgs(retryNumber, delay, exception));
        }
    }

    /// <summary>A <see cref="RetryPolicy"/> whose detection strategy is a new <typeparamref name="T"/>.</summary>
    public class RetryPolicy<T> : RetryPolicy where T : ITransientErrorDetectionStrategy, new()
    {
        public RetryPolicy(RetryStrategy retryStrategy)
            : base(new T(), retryStrategy)
        {
        }
    }
}
