/*
 * Defines two ArgumentOutOfRangeException subclasses that carry the violated bound as a long.
 * SettingsManager.SetDiskCacheSizeLimitGB throws them. The DiskCacheLimitGB getter catches them
 * and returns the carried bound, cast to int, in place of the stored value.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.C4R.PAC.Core.Settings.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class AboveMaxValueException : ArgumentOutOfRangeException
    {
        /// <summary>
        /// Uses the base parameterless constructor, so message and parameter name are the framework
        /// defaults; only the bound is recorded.
        /// </summary>
        public AboveMaxValueException(long maxValue)
        {
            MaxValue = maxValue;
        }

        protected AboveMaxValueException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Example: if the computed upper bound is 40, setting 100 raises this with 40, and
        /// DiskCacheLimitGB then reports 40.
        /// </summary>
        public long MaxValue { get; private set; }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class BelowMinValueException : ArgumentOutOfRangeException
    {
        /// <summary>
        /// Mirrors AboveMaxValueException, recording SettingConstants.MinDiskCacheLimitGB when a
        /// requested limit is below it.
        /// </summary>
        public BelowMinValueException(long minValue)
        {
            MinValue = minValue;
        }

        protected BelowMinValueException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        public long MinValue { get; private set; }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
