/*
 * Argument checks that return nothing when the input passes and throw at once when it fails. Range
 * checks throw ArgumentOutOfRangeException carrying the offending value, null checks throw
 * ArgumentNullException, and the rest throw ArgumentException.
 */
using System;
using System.Collections;

namespace Autodesk.Dorvanex.Http
{
    public static class Guard
    {
        /// <summary>
        /// A value equal to the ceiling passes and only a strictly larger one throws: 5 against
        /// ceiling 5 returns, while 5.1 throws.
        /// </summary>
        public static void GreaterThan(double value, double ceiling, string argumentName)
        {
            if (value > ceiling)
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be greater than: " + ceiling);
        }

        public static void IsFalse(bool value, string argumentName)
        {
            if (!value)
                throw new ArgumentException(argumentName);
        }

        /// <summary>
        /// Throws when the collection has no items.
        /// </summary>
        public static void IsEmpty(ICollection value, string argumentName)
        {
            // The null check runs first so a null collection gives ArgumentNullException instead
            // of a NullReferenceException when Count is read.
            IsNull(value, argumentName);

            if (value.Count == 0)
                throw new ArgumentException(argumentName);
        }

        public static void IsNull(object value, string argumentName)
        {
            if (value == null)
                throw new ArgumentNullException(argumentName);
        }

        public static void IsNullOrWhiteSpace(string value, string argumentName)
        {
            // Null gives ArgumentNullException through IsNull, and an empty or blank string then
            // gives ArgumentException.
            IsNull(value, argumentName);

            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException(argumentName);
        }

        public static void IsTrue(bool value, string argumentName)
        {
            if (value)
                throw new ArgumentException(argumentName);
        }

        /// <summary>
        /// Zero passes, and only values below zero throw.
        /// </summary>
        public static void NegativeValue(int value, string argumentName)
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be negative.");
        }

        public static void NegativeValue(long value, string argumentName)
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be negative.");
        }

        /// <summary>
        /// Enum.IsDefined matches only named members, so a combined flags value such as 3 is
        /// rejected unless some member equals 3.
        /// </summary>
        public static void UndefinedEnum(Type enumType, object value, string argumentName)
        {
            if (!Enum.IsDefined(enumType, value))
                throw new ArgumentException(string.Format("{0}: Undefined enum value for {1}", argumentName, enumType));
        }
    }
}
