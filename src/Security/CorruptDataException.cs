using System;
using Microsoft.Win32;
using System.Runtime.Serialization;

namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// An exception class for Secure Storage to indicate that
    /// the information being read is corrupt or has otherwise been tampered with.
    /// </summary>
    [Serializable()]
    public class CorruptDataException : System.Exception
    {
		/// <summary>
		/// Exception thrown when corrupt data is read from non-volatile storage.
		/// </summary>
		/// <param name="exceptionMessage">The exception message</param>
        public CorruptDataException(string exceptionMessage)
            : base(exceptionMessage)
        { }


        /// <summary>
        /// Exception thrown when corrupt data is read from non-volatile storage.
        /// </summary>
        public CorruptDataException()
            : base("Attempt to read non-volatile information encountered corrupt data.")
        {
        }

		/// <summary>
		/// Exception thrown when corrupt data is read from non-volatile storage.
		/// </summary>
		/// <param name="message">Describes the reason the exception occurred</param>
		/// <param name="ex">A reference to the inner exception</param>
		public CorruptDataException(string message, Exception ex)
			: base(message, ex)
		{
		}

		/// <summary>
		/// Creates the exception from serialized data.
		/// </summary>
		/// <param name="info">Serialized object data.</param>
		/// <param name="context">Source or destination context.</param>
		protected CorruptDataException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
    }
}
