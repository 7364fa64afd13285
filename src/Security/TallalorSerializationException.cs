using System;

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
    }
}
