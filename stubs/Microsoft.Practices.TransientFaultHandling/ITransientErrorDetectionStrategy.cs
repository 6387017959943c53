// Stand-in for Microsoft.Practices.TransientFaultHandling (the transient fault handling block,
// not served by NuGet). The retries themselves are done through Polly; see RetryPolicy.cs.
using System;

namespace Microsoft.Practices.TransientFaultHandling
{
    /// <summary>Decides whether an exception is transient, that is, worth retrying.</summary>
    public interface ITransientErrorDetectionStrategy
    {
        bool IsTransient(Exception ex);
    }

    /// <summary>Treats every exception as transient (used by the default policies).</summary>
    internal sealed class CatchAllTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex) => true;
    }

    /// <summary>Treats no exception as transient (used by <see cref="RetryPolicy.NoRetry"/>).</summary>
    internal sealed class NeverTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex) => false;
    }
}
