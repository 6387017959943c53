/*
 * Exception that carries the id of a trimmed model in ModelId, set by the public constructor. The
 * serialization constructor and GetObjectData only pass through to the base Exception, so ModelId
 * is not written or restored by them.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.C4R.PAC.Core.Exceptions
{
    [Serializable]
    public class ModelWasTrimmedException : Exception
    {
        public ModelWasTrimmedException(string modelId)
        {
            ModelId = modelId;
        }

        protected ModelWasTrimmedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string ModelId { get; set; }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
