using System;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Exception thrown when the UI is unable to set a value because the desired input is not a valid element of the constraint.
	/// </summary>
	/// <remarks>
	/// A message which explains what caused the exception is provided with each instance.(inherited from <see cref="InstrumentException"/>)
	/// </remarks>
	[Serializable]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification="Empty Constructor for this class makes no sense, it needs to have an element and constraint")]
    public class ConstraintException : InstrumentException
	{
		#region Contructors

		/// <summary>
		/// Takes an already-built ResourceId and passes no inner exception.
		/// </summary>
		internal ConstraintException(Enum errorNumber, StatusSystem.ResourceId customStatusId, params object[] arguments)
			: base(errorNumber, null, customStatusId, arguments)
		{
        }
		internal ConstraintException(Enum errorNumber, Enum customStatusId, params object[] arguments)
			: base(errorNumber, customStatusId, arguments)
		{
        }

        internal ConstraintException(Enum errorNumber, Exception innerException, Enum customStatusId, params object[] arguments)
			: base(errorNumber, innerException, customStatusId, arguments)
		{
        }

		/// <summary>
		/// Constructs an instance of the ConstraintException with the specified error code.
		/// </summary>
		/// <param name="errorNumber">Error code of this exception.</param>
		internal ConstraintException(Enum errorNumber)
			: base(errorNumber)
		{
        }

        /// <summary>
        /// Unlike the obsolete public InstrumentException overloads, no null check is made on
        /// resourceManager here.
        /// </summary>
        internal ConstraintException(Enum statusNumber, ResourceManager resourceManager, string resourceId, params object[] arguments)
			: base(statusNumber, null, new StatusSystem.ResourceId(resourceManager, resourceId), arguments)
		{
        }
        /// <summary>
        /// Wraps an existing queue item; its severity is kept as it is.
        /// </summary>
        internal ConstraintException(StatusQueueItem item)
			:base(item)
		{
        }

        /// <summary>
        /// Creates a constraint exception from serialized data.
        /// </summary>
        /// <param name="info">Serialized object data.</param>
        /// <param name="context">Source or destination context.</param>
        protected ConstraintException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

	}
}
