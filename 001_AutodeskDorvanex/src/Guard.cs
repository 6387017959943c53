using System;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     Common guard methods for argument validation and exception thrower.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        ///     Throws an exception if the value is less than the floor limit.
        /// </summary>
        public static void LessThan(double value, double floor, string argumentName)
        {
            if (value < floor)
            {
                // NaN never compares less than the floor, so it passes this check.
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be less than: " + floor);
            }
        }

        /// <summary>
        ///     Throws an exception if the value is greater than the ceiling.
        /// </summary>
        public static void GreaterThan(double value, double ceiling, string argumentName)
        {
            if (value > ceiling)
            {
                throw new ArgumentOutOfRangeException(argumentName, value,
                    "Value may not be greater than: " + ceiling);
            }
        }

        /// <summary>
        ///     Throws an exception if the value is false.
        /// </summary>
        public static void IsFalse(bool value, string argumentName)
        {
            if (value == false)
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        ///     Throws an exception if the value is null.
        /// </summary>
        public static void IsNull(object value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        ///     Throws an exception if the value is null or blank.
        /// </summary>
        public static void IsNullOrWhiteSpace(string value, string argumentName)
        {
            // Null throws ArgumentNullException; empty or blank text throws ArgumentException.
            IsNull(value, argumentName);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        ///     Throws an exception if the value is true.
        /// </summary>
        public static void IsTrue(bool value, string argumentName)
        {
            if (value == true)
            {
                throw new ArgumentException(argumentName);
            }
        }

        /// <summary>
        ///     Throws an exception if the value is zero.
        /// </summary>
        public static void IsZero(int value, string message)
        {
            // The second argument is used as the exception message, not as a parameter name.
            if (value == 0)
            {
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        ///     Throws an exception if the value is positive.
        /// </summary>
        public static void PositiveValue(int value, string argumentName)
        {
            if (value > 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be positive.");
            }
        }

        /// <summary>
        ///     Throws an exception if the value is positive.
        /// </summary>
        public static void PositiveValue(long value, string argumentName)
        {
            if (value > 0L)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be positive.");
            }
        }

        /// <summary>
        ///     Throws an exception if the value is negative.
        /// </summary>
        public static void NegativeValue(int value, string argumentName)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be negative.");
            }
        }

        /// <summary>
        ///     Throws an exception if the value is negative.
        /// </summary>
        public static void NegativeValue(long value, string argumentName)
        {
            if (value < 0L)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be negative.");
            }
        }

        /// <summary>
        ///     Throws an exception if the value is non-negative.
        /// </summary>
        public static void NonNegativeValue(int value, string argumentName)
        {
            if (value >= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-negative.");
            }
        }

        /// <summary>
        ///     Throws an exception if the value is non-negative.
        /// </summary>
        public static void NonNegativeValue(long value, string argumentName)
        {
            if (value >= 0L)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-negative.");
            }
        }

        /// <summary>
        ///     Throws an exception if the value is non-positive.
        /// </summary>
        public static void NonPositiveValue(int value, string argumentName)
        {
            if (value <= 0)
            {
                // The message says non-negative, yet zero is rejected here too; only values above
                // zero pass.
                throw new ArgumentOutOfRangeException(argumentName, value, "Value must be non-negative");
            }
        }

        /// <summary>
        ///     Throws an exception if the value is non-positive.
        /// </summary>
        public static void NonPositiveValue(long value, string argumentName)
        {
            if (value <= 0L)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value must be non-negative");
            }
        }

        /// <summary>
        ///     Throws an exception if the value is not an appropriate value for the enum.
        /// </summary>
        public static void UndefinedEnum(Type enumType, object value, string argumentName)
        {
            // Enum.IsDefined throws ArgumentException on its own if the value's type does not
            // match the enum type.
            if (!Enum.IsDefined(enumType, value))
            {
                throw new ArgumentException(string.Format("{0}: Undefined enum value for {1}", argumentName, enumType));
            }
        }
    }
}
