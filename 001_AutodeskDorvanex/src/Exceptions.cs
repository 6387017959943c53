using System;
using System.IO;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     Common constructors for exceptions.
    /// </summary>
    public static class Exceptions
    {
        /// <summary>
        ///     Exception representing a bad argument.
        /// </summary>
        public static Exception Argument(string paramName) { return new ArgumentException(paramName); }

        /// <summary>
        ///     Exception representing a bad null argument.
        /// </summary>
        public static Exception ArgumentNull(string paramName) { return new ArgumentNullException(paramName); }

        /// <summary>
        ///     Exception representing a bad value.
        /// </summary>
        public static Exception ArgumentOutOfRange(string paramName)
        {
            return new ArgumentOutOfRangeException(paramName);
        }

        /// <summary>
        ///     Exception representing a bad operation.
        /// </summary>
        public static Exception InvalidOperation(string message) { return new InvalidOperationException(message); }

        /// <summary>
        ///     Exception representing a missing file.
        /// </summary>
        public static Exception FileNotFound(string fileName) { return new FileNotFoundException("File missing.", fileName); }
    }
}
