/*
 * Exception that carries only a message; the protected constructor lets serialization rebuild it,
 * as Serializable exceptions require.
 */
using System;
using System.Runtime.Serialization;

namespace Agilent.Cdf.Api.Security
{
    [Serializable]
    public class TallalorInternalBufferOverflowException : Exception
    {
        public TallalorInternalBufferOverflowException(string msg) : base(msg)
        {
        }

        protected TallalorInternalBufferOverflowException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
