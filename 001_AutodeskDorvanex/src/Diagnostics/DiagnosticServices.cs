using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///   Services for diagnostic logging and metrics. <see cref="ILog"/> and <see cref="IMetricsLog"/> implementations
    ///   should be registered with the <see cref="ApplicationServices"/> container providing support for analytics and diagnostics.
    /// </summary>
    public static class DiagnosticServices
    {
        /// <summary>
        ///     Default name used for bucketing and grouping metrics.
        /// </summary>
        public static string DefaultMetricsName { get; set; }

        // internals

        private const string AnalyticsName = "DorvanexAnalytics";
        private const string DiagnosticName = "DorvanexDiagnostic";
        private const string DiagnosticInstanceName = "DorvanexDiagnosticInstance";

        static DiagnosticServices()
        {
            // Assigned before the registrations, so it is already set even if a registration below
            // throws.
            DefaultMetricsName = "dorvanex";

            // register as a thread lifetime manager to be re-used within the same thread and cleared between requests
            // register a non-singleton instance for diagnostic items to use to avoid log items being re-used in the case of logging from
            // within logging. for example: logging analytics may result in an exception being raised that then logs a diagnostic item
            ApplicationServices.Instance.Container.RegisterType<LogItem>(AnalyticsName, new PerThreadLifetimeManager());
            // Per-thread items are kept separate from the analytics item, so diagnostic logging
            // during analytics logging does not overwrite the analytics item.
            ApplicationServices.Instance.Container.RegisterType<LogItem>(DiagnosticName, new PerThreadLifetimeManager());
            // Uses the default transient lifetime, so each resolve creates a fresh item.
            ApplicationServices.Instance.Container.RegisterType<LogItem>(DiagnosticInstanceName);
        }

        /// <summary>
        /// Gets the singleton instance of a log item used for analytics.
        /// </summary>
        public static LogItem GetAnalyticsItem()
        {
            // Returns the same item for every call on one thread; callers must Reset it to avoid
            // carrying over earlier values.
            return ApplicationServices.Instance.Container.Resolve<LogItem>(AnalyticsName);
        }

        /// <summary>
        /// Gets the analytics logger.
        /// </summary>
        public static ILog GetAnalyticsLogger()
        {
            ILog log = null;

            if (ApplicationServices.Instance.Container.IsRegistered<ILog>(AnalyticsName))
            {
                log = ApplicationServices.Instance.Container.Resolve<ILog>(AnalyticsName);
            }

            // Never returns null; with no registration the logger silently discards everything.
            return log ?? NullLog.Log;
        }

        /// <summary>
        /// Gets a non-singleton instance of a log item used for diagnostics.
        /// </summary>
        public static LogItem GetDiagnosticItem()
        {
            // Shared per thread like the analytics item, under a different name.
            return ApplicationServices.Instance.Container.Resolve<LogItem>(DiagnosticName);
        }

        /// <summary>
        /// Gets a new instance of a log item used for diagnostics.
        /// </summary>
        public static LogItem GetNewDiagnosticItem()
        {
            return ApplicationServices.Instance.Container.Resolve<LogItem>(DiagnosticInstanceName);
        }

        /// <summary>
        ///     Gets the general diagnostic logger.
        /// </summary>
        public static ILog GetLogger()
        {
            ILog log = null;

            if (ApplicationServices.Instance.Container.IsRegistered<ILog>("DorvanexDiagnostics"))
            {
                log = ApplicationServices.Instance.Container.Resolve<ILog>("DorvanexDiagnostics");
            }

            return log ?? NullLog.Log;
        }

        /// <summary>
        /// Gets a diagnostic logger whose name type has been set to the specified <paramref name="name"/>.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            Guard.IsNullOrWhiteSpace(name, "name");
            ILog log = null;

            if (ApplicationServices.Instance.Container.IsRegistered<ILog>("DorvanexNamed"))
            {
                // The requested name is passed as the "name" constructor argument of the
                // registered logger.
                log = ApplicationServices.Instance.Container.Resolve<ILog>("DorvanexNamed", new ParameterOverride("name", name));
            }

            return log ?? NullLog.Log;
        }

        /// <summary>
        ///     Gets the diagnostic logger whose name type has been set to the name of the type this executing code is in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog GetCurrentClassLogger()
        {
            // Frame 1 is the method that called this one; NoInlining keeps this method's own frame
            // from disappearing.
            StackFrame frame = new StackFrame(1, false);
            MethodBase method = frame.GetMethod();
            var nextMethod = method;

            // unwind stack for constructors
            for (int i = 2; nextMethod != null && nextMethod.IsConstructor; i++)
            {
                method = nextMethod;
                nextMethod = new StackFrame(i, false).GetMethod();

                if (nextMethod == null)
                {
                    break;
                }
            }

            // The declaring type of the last constructor frame reached, or of the plain calling
            // method, names the logger.
            var type = method.DeclaringType;

            return GetLogger(type);
        }

        /// <summary>
        /// Gets a diagnostic logger whose name has been set to the full name of the specified <paramref name="type"/>.
        /// </summary>
        public static ILog GetLogger(Type type)
        {
            Guard.IsNull(type, "type");
            return GetLogger(type.FullName);
        }

        /// <summary>
        /// Gets it a diagnostic metrics logger, preferably the one defined with the <see cref="DefaultMetricsName"/>.
        /// </summary>
        public static IMetricsLog GetMetricsLogger()
        {
            return GetMetricsLogger(DefaultMetricsName);
        }

        /// <summary>
        ///     Gets the diagnostic metrics logger of the specified <paramref name="name"/>.
        /// </summary>
        public static IMetricsLog GetMetricsLogger(string name)
        {
            Guard.IsNullOrWhiteSpace(name, "name");
            IMetricsLog log = null;

            if (ApplicationServices.Instance.Container.IsRegistered<IMetricsLog>(name))
            {
                log = ApplicationServices.Instance.Container.Resolve<IMetricsLog>(name);
            }

            // Unregistered names fall back to the shared no-op metrics logger instead of throwing.
            return log ?? NullMetricsLog.Log;
        }

        /// <summary>
        ///     Creates a log item timer for automatically setting the "duration" property.
        /// </summary>
        public static LogTimer StartTimer(LogItem item)
        {
            Guard.IsNull(item, "log item");
            var timer = new LogTimer(item);
            timer.Start();
            return timer;
        }

        /// <summary>
        ///     Creates a log item timer for automatically setting the property of name <paramref name="key"/>.
        /// </summary>
        public static LogTimer StartTimer(LogItem item, string key)
        {
            Guard.IsNull(item, "log item");
            Guard.IsNullOrWhiteSpace(key, "log item key");
            var timer = new LogTimer(item, key);
            timer.Start();
            return timer;
        }

        /// <summary>
        ///     Creates a stats logger timer for sending a "duration" metric.
        /// </summary>
        public static LogTimer StartTimer(IMetricsLog metrics, string metricName)
        {
            Guard.IsNull(metrics, "metrics logger");
            Guard.IsNullOrWhiteSpace(metricName, "metric name");
            var timer = new LogTimer(metrics, metricName);
            timer.Start();
            return timer;
        }

        /// <summary>
        ///     Creates a stats logger timer for sending a metric.
        /// </summary>
        public static LogTimer StartTimer(LogItem item, IMetricsLog metrics, string metricName)
        {
            Guard.IsNull(item, "log item");
            Guard.IsNull(metrics, "metrics logger");
            Guard.IsNullOrWhiteSpace(metricName, "metric name");
            // The item key is fixed to "duration", matching BaseFacet.Duration.
            var timer = new LogTimer(item, "duration", metrics, metricName);
            timer.Start();
            return timer;
        }

        /// <summary>
        ///     Creates a timer for logging analytics (to set the <paramref name="key"/> property) and stats (to track the <paramref name="metricName"/> metric).
        /// </summary>
        public static LogTimer StartTimer(LogItem item, string key, IMetricsLog metrics, string metricName)
        {
            Guard.IsNull(item, "log item");
            Guard.IsNullOrWhiteSpace(key, "log item key");
            Guard.IsNull(metrics, "metrics logger");
            Guard.IsNullOrWhiteSpace(metricName, "metric name");
            var timer = new LogTimer(item, key, metrics, metricName);
            timer.Start();
            return timer;
        }
    }

    // ReSharper disable once InconsistentNaming
    /// <summary>
    ///     A basic timer used to log a duration metric both for logging and statsd purposes.
    /// </summary>
    public class LogTimer : IDisposable
    {
        private readonly Stopwatch _sw = new Stopwatch();
        private readonly LogItem _item;
        private readonly string _key;
        private readonly string _metricName;
        private readonly IMetricsLog _metrics;
        /// <summary>
        /// Guards against recording twice, for example an explicit Record followed by Dispose.
        /// </summary>
        private bool _alreadyRecorded;

        public LogTimer(LogItem item) : this(item, "duration")
        {
        }

        public LogTimer(LogItem item, string key) : this(item, key, null, null)
        {
        }

        public LogTimer(IMetricsLog metricsLog, string metricName) : this(null, null, metricsLog, metricName)
        {
        }

        public LogTimer(LogItem item, string key, IMetricsLog metrics, string metricName)
        {
            _item = item;
            _key = key;
            _metrics = metrics;
            _metricName = metricName;
        }

        /// <summary>
        /// The amount of time that has elapsed.
        /// </summary>
        public TimeSpan Elapsed
        {
            get { return _sw.Elapsed; }
        }

        /// <summary>
        /// The amount of time in milliseconds that has elapsed.
        /// </summary>
        public long ElapsedMilliseconds
        {
            get { return _sw.ElapsedMilliseconds; }
        }

        /// <summary>
        /// Starts the stop watch.
        /// </summary>
        public void Start()
        {
            _sw.Start();
        }

        /// <summary>
        /// Stops the stop watch.
        /// </summary>
        public void Stop()
        {
            _sw.Stop();
        }

        /// <summary>
        /// Records the current elapsed time in milliseconds to the log item and/or metrics logger.
        /// </summary>
        public void Record()
        {
            if (_alreadyRecorded)
            {
                return;
            }

            if (_item != null)
            {
                // Stored as whole milliseconds; 1.9 ms records as 1. The key is null when only a
                // metrics logger was given, but then the item is null too.
                _item.Properties[_key] = _sw.ElapsedMilliseconds;
            }

            if (_metrics != null)
            {
                // Reads the live stopwatch, so recording without Stop reports the time up to this
                // call.
                _metrics.Timer(_metricName, _sw.ElapsedMilliseconds);
            }

            // Set only after both writes succeed; if either throws, a later Record tries again.
            _alreadyRecorded = true;
        }

        /// <summary>
        /// Resets the timer to zero and marks it as un-recorded.
        /// </summary>
        public void Reset()
        {
            _sw.Reset();
            // Clears the flag so the next Record or Dispose writes again.
            _alreadyRecorded = false;
        }

        #region IDisposable Members

        public void Dispose()
        {
            _sw.Stop();
            // Stop comes first so the recorded value does not include time spent after disposal
            // began.
            Record();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
