using System;
using System.Runtime.Serialization;

namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// An object could not be serialized to, or deserialized from, a secure stream.
    /// </summary>
    [Serializable]
    public class TallalorSerializationException : Exception
    {
        public TallalorSerializationException(string msg) : base(msg)
        {
        }

        protected TallalorSerializationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
