using System;
using System.ComponentModel;
using System.Resources;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// Exception that indicates an error from a device.
	/// </summary>
	[Serializable]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification="Empty Constructor for this class makes no sense, it needs to have an instrument error number")]
    public class InstrumentException : Exception
	{
		private StatusQueueItem m_statusQueueItem;

		#region Constructors
		
		/// <summary>
		/// The base message is passed as null because the text comes from the status queue item.
		/// The item is given this exception, so it exists before any handler can read Severity,
		/// StatusNumber or the custom message.
		/// </summary>
		internal InstrumentException(Enum statusNumber, Exception innerException, 
            StatusSystem.ResourceId customMessageId, params object [] arguments)
            : base(null, innerException)
		{
			// Every exception built through this constructor is recorded with Error severity,
			// whatever the status number is.
			m_statusQueueItem = new StatusQueueItem(
				StatusSeverity.Error, statusNumber, this, customMessageId, arguments);
		}

        /// <summary>
        /// Creates an instrument exception with the specified status number, inner exception, message resource id and replacement parameters.
        /// </summary>
        /// <param name="statusNumber">Status number.</param>
        /// <param name="innerException">Inner exception.</param>
        /// <param name="customMessageId">Custom message id. The resource manager for the custom message is the resource manager associated with the enumeration type of the statusNumber.</param>
        /// <param name="arguments">Replacement parameters for place holders in the custom message.</param>
        public InstrumentException(Enum statusNumber, Exception innerException, 
            Enum customMessageId, params object[] arguments)
            : this(statusNumber, innerException, new StatusSystem.ResourceId(customMessageId), arguments)
        {
        }

        /// <summary>
        /// Creates an instrument exception with the specified status number and inner exception.
        /// </summary>
        /// <param name="statusNumber">Status number.</param>
        /// <param name="innerException">Inner exception.</param>
		public InstrumentException(Enum statusNumber, Exception innerException)
			: this(statusNumber, innerException, (Enum)null, new object [0])
		{}

        /// <summary>
        /// Creates an instrument exception with the specified status number, message resource id and replacement parameters.
        /// </summary>
        /// <param name="statusNumber">Status number.</param>
        /// <param name="customMessageId">Custom message id. The resource manager for the custom message is the resource manager associated with the enumeration type of the statusNumber.</param>
        /// <param name="arguments">Replacement parameters for place holders in the custom message.</param>
		public InstrumentException(Enum statusNumber, Enum customMessageId, params object[] arguments)
			: this(statusNumber, null, customMessageId, arguments)
		{}

        /// <summary>
        /// Creates an instrument exception with the specified status number.
        /// </summary>
        /// <param name="statusNumber">Status number.</param>
        public InstrumentException(Enum statusNumber)
            : this(statusNumber, null, (Enum)null, new object[0])
		{}

		/// <summary>
		/// Wraps an existing queue item as it is. No inner exception or base message is passed, and
		/// the severity is whatever the item already holds, which may be something other than
		/// Error.
		/// </summary>
		internal InstrumentException(StatusQueueItem item)
		{
			m_statusQueueItem = item;
        }

        /// <summary>
        /// Creates an instrument exception from serialized data.
        /// </summary>
        /// <param name="info">Serialized object data.</param>
        /// <param name="context">Source or destination context.</param>
        protected InstrumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            m_statusQueueItem = (StatusQueueItem)info.GetValue("StatusQueueItem", typeof(StatusQueueItem));
        }

        /// <summary>
        /// Writes the exception data, including the status queue item, for serialization.
        /// </summary>
        /// <param name="info">Serialized object data.</param>
        /// <param name="context">Source or destination context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("StatusQueueItem", m_statusQueueItem, typeof(StatusQueueItem));
        }

        /// <summary>
        /// Creates an instrument exception with the specified status number, inner exception, message resource manager, message resource id, and replacement parameters.
        /// </summary>
        /// <param name="statusNumber">Status number.</param>
        /// <param name="innerException">Inner exception.</param>
        /// <param name="resourceManager">Resource manager which contains the custom message that matches resourceId.</param>
        /// <param name="resourceId">Resource Id that represents a unique string in the resource manager.</param>
        /// <param name="arguments">Optional objects that are used to replace placeholders in custom message.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use InstrumentException(Enum, Exception, Enum, ...) instead.  Obsoleted 4/13/2007.")]
        public InstrumentException(Enum statusNumber, Exception innerException,
            ResourceManager resourceManager, string resourceId, params object[] arguments)
            : this(statusNumber, innerException, new StatusSystem.ResourceId(resourceManager, resourceId), arguments)
        {
            // This check runs only after the chained constructor has already built a ResourceId
            // from the null manager. So whatever ResourceId does with a null manager happens
            // first, and this exception replaces any outcome only if that call returns normally.
            if (resourceManager == null)
            {
                throw new ArgumentNullException("resourceManager");
            }
        }

        /// <summary>
        /// Creates an instrument exception with the specified status number, message resource manager, message resource id, and replacement parameters.
        /// </summary>
        /// <param name="statusNumber">Status number.</param>
        /// <param name="resourceManager">Resource manager which contains the custom message that matches resourceId.</param>
        /// <param name="resourceId">Resource Id that represents a unique string in the resource manager.</param>
        /// <param name="arguments">Optional objects that are used to replace placeholders in custom message.</param>
        [Obsolete("Use InstrumentException(Enum, Enum, ...) instead.  Obsoleted 4/13/2007.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public InstrumentException(int statusNumber, ResourceManager resourceManager, string resourceId, params object [] arguments)
			: this((ScpiStatusNumber)statusNumber, null, new StatusSystem.ResourceId(resourceManager, resourceId), arguments)
		{
			// The int is cast to ScpiStatusNumber without validation, so a number that is not a
			// defined member still passes through as that enum type.
			if (resourceManager == null)
			{
				throw new ArgumentNullException("resourceManager");
			}
		}

		#endregion

		#region Public Members

        /// <summary>
        /// Server severity.
        /// </summary>
        [Obsolete("Obsoleted March 16th 2007.  Please use the Severity property.")]
        public StatusSeverity ErrorSeverity
        {
            get
            {
                // Severity and this property read the same item, so the two always agree.
                return m_statusQueueItem.Severity;
            }
        }

        /// <summary>
        /// Severity of the status.
        /// </summary>
        public StatusSeverity Severity
        {
            get
            {
                return m_statusQueueItem.Severity;
            }
        }

        /// <summary>
        /// Status number.
        /// </summary>
        [Obsolete("Obsoleted March 16th 2007.  Please use the StatusNumber property.")]
        public int ErrorNumber
        {
            get
            {
                // The same value as StatusNumber.
                return m_statusQueueItem.ErrorNumber;
            }
        }

        /// <summary>
        /// Status number.
        /// </summary>
        public int StatusNumber
        {
            get
            {
                // The enum is converted through Convert.ToInt32. An underlying value outside the
                // int range, such as a large uint, throws OverflowException here rather than
                // wrapping.
                return Convert.ToInt32(m_statusQueueItem.StatusNumber);
            }
        }

        /// <summary>
        /// Custom error message for this session.
        /// </summary>
        [Obsolete("Use GetCustomStatusMessage(CultureInfo) instead.  Obsoleted 3/23/2007")]
		public override string Message
		{
			get
			{
				// The exception's Message therefore goes through the custom-message lookup rather
				// than Exception's stored message.
				return GetCustomErrorMessage();
			}
		}

        /// <summary>
        /// Retrieves custom error message for given cutlure for this session.
        /// </summary>
		/// <remarks>
		/// This property will surface the custom user message that was reported.
		/// You would have to set the <see cref="InstrumentSession.LanguageId"/> property of the session 
		/// that encountered the exception to get the desired culture.
		/// </remarks>
        /// <returns>Custom error message.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use GetCustomStatusMessage(CultureInfo) instead.  Obsoleted 3/23/2007", true)]
        public string GetCustomErrorMessage()
        {
            // Uses the calling thread's UI culture, not the session's language.
            return GetCustomErrorMessage(CultureInfo.CurrentUICulture);
        }

		/// <summary>
		/// Retrieves custom error message for given status messages.
		/// </summary>
		/// <param name="cultureInfo">Culture info of status reason.</param>
		/// <returns>Custom error message.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Use GetCustomStatusMessage(CultureInfo) instead.  Obsoleted 3/23/2007", true)]
		public string GetCustomErrorMessage(CultureInfo cultureInfo)
		{
			return GetCustomStatusMessage(cultureInfo);
		}

		/// <summary>
		/// Retrieves custom error message for given status messages for the given culture.
		/// </summary>
		/// <remarks>
		/// This property will surface the custom user message that was reported.
		/// You would have to set the <see cref="InstrumentSession.LanguageId"/> property of the session 
		/// that encountered the exception to get the desired culture.
		/// </remarks>
		/// <param name="cultureInfo">Culture info of status reason.</param>
		/// <returns>Custom status message.</returns>
        public string GetCustomStatusMessage(CultureInfo cultureInfo)
        {
            // The culture chosen affects only the custom text. The status number and severity do
            // not change.
            return m_statusQueueItem.GetCustomStatusMessage(cultureInfo);
        }

		#endregion

		#region Internal Members

		internal StatusQueueItem StatusQueueItem
		{
			get
			{
				return m_statusQueueItem;
			}
		}

		#endregion

	}
}
