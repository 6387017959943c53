using System;

namespace Autodesk.Extensions
{
    /// <summary>
    ///     A value that may be absent. A null converts to the empty value.
    /// </summary>
    public readonly struct Maybe<T>
    {
        private readonly T _value;

        public Maybe(T value)
        {
            _value = value;
            HasValue = value != null;
        }

        public bool HasValue { get; }

        /// <summary>
        ///     The value; throws when there is none.
        /// </summary>
        public T Value => HasValue ? _value : throw new InvalidOperationException("The value is empty.");

        /// <summary>
        ///     The value, or the given one when there is none.
        /// </summary>
        public T Or(T other) => HasValue ? _value : other;

        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);

        public override string ToString() => HasValue ? _value.ToString() : string.Empty;
    }

    public static class Maybe
    {
        public static Maybe<T> Empty<T>() => default(Maybe<T>);
    }
}
