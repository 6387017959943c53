namespace Autodesk.Extensions.Mocking
{
    /// <summary>
    ///     A source of random numbers that tests can replace.
    /// </summary>
    public interface IRandom
    {
        /// <summary>
        ///     A number from 0 up to, not including, <paramref name="maxValue"/> (0 when it is 0).
        /// </summary>
        int Next(int maxValue);
    }
}
