using System;

namespace Autodesk.Extensions
{
    /// <summary>
    ///     Argument checks.
    /// </summary>
    public static class Check
    {
        /// <summary>
        ///     Throws <see cref="ArgumentNullException"/> naming the argument when the value is null.
        /// </summary>
        public static void IsNotNull<T>(this T value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}
