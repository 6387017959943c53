/*
 * Supplies IRandom numbers from one Random per instance; the lock lets several threads share it,
 * since Random isn't thread-safe.
 */
using System;

namespace Autodesk.Extensions.Mocking.Internal
{
    /// <summary>
    ///     <see cref="Mocking.IRandom"/> over <see cref="Random"/>.
    /// </summary>
    public class MockableRandom : Mocking.IRandom
    {
        private readonly Random _random = new Random();

        public int Next(int maxValue)
        {
            lock (_random)
            {
                return _random.Next(maxValue);
            }
        }
    }
}
