/*
 * Declares a serializable exception with the usual message, inner-exception and serialization
 * constructors and no extra state. Its GetObjectData adds nothing beyond the base data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Autodesk.C4R.PAC.Core.Settings.Exceptions
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class HelpConfigurationException : Exception
    {
        public HelpConfigurationException() { }
        public HelpConfigurationException(string message) : base(message) { }
        public HelpConfigurationException(string message, Exception innerException) : base(message, innerException) { }
        protected HelpConfigurationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
