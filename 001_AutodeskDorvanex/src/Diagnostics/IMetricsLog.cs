namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///     A statsd-style metrics logger; <see cref="NullMetricsLog"/> is the one that logs nothing.
    /// </summary>
    public interface IMetricsLog
    {
        string Namespace { get; set; }

        void Count(string name, int count = 1);

        void Gauge(string name, int value);

        void Timer(string name, int milliseconds);

        void Timer(string name, long milliseconds);

        void Set(string name, int value);

        void Calendargram(string name, string value, string period);

        void Calendargram(string name, int value, string period);

        void Raw(string name, int value, long? epoch = null);
    }
}
