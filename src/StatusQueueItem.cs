using System;
using System.Globalization;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// One published status: its severity and number, an optional custom message with its
	/// formatting arguments, and the session it was published to. Status systems queue these items;
	/// SYST:ERR? and the GUI status bar read them.
	/// </summary>
	[Serializable]
	public class StatusQueueItem
	{
		private StatusSeverity m_severity;
		private Enum m_statusId;
		private object m_tag;
		private object[] m_formattingArguments;
		private StatusSystem.ResourceId m_customMessageId;
		[NonSerialized]
		private SessionId m_sessionId;
		private DateTime m_timeReceived;

		/// <summary>
		/// Creates an item with no custom message.
		/// </summary>
		public StatusQueueItem(StatusSeverity severity, Enum statusId)
			: this(null, severity, statusId, new StatusSystem.ResourceId((Enum)null), new object[0])
		{
		}

		/// <summary>
		/// Creates an item whose custom message is the catalog text of customMessageId, formatted with the arguments.
		/// </summary>
		public StatusQueueItem(StatusSeverity severity, Enum statusId, Enum customMessageId, params object[] arguments)
			: this(null, severity, statusId, new StatusSystem.ResourceId(customMessageId), arguments)
		{
		}

		/// <summary>
		/// Creates an item that carries a tag, such as the transaction it reports on.
		/// </summary>
		public StatusQueueItem(object tag, StatusSeverity severity, Enum statusId)
			: this(tag, severity, statusId, new StatusSystem.ResourceId((Enum)null), new object[0])
		{
		}

		/// <summary>
		/// Creates the item of an exception; the exception itself is not kept.
		/// </summary>
		internal StatusQueueItem(StatusSeverity severity, Enum statusId, Exception exception, StatusSystem.ResourceId customMessageId, params object[] arguments)
			: this(null, severity, statusId, customMessageId, arguments)
		{
		}

		/// <summary>
		/// Creates an item with every part given.
		/// </summary>
		internal StatusQueueItem(object tag, StatusSeverity severity, Enum statusId, StatusSystem.ResourceId customMessageId, params object[] arguments)
		{
			if (statusId == null)
			{
				throw new ArgumentNullException("statusId");
			}
			m_tag = tag;
			m_severity = severity;
			m_statusId = statusId;
			m_customMessageId = customMessageId;
			m_formattingArguments = arguments;
		}

		/// <summary>Gets the severity.</summary>
		public StatusSeverity Severity
		{
			get { return m_severity; }
		}

		/// <summary>Gets the status id: a ScpiStatusNumber, or a value of an instrument's own status enum.</summary>
		public Enum StatusId
		{
			get { return m_statusId; }
		}

		/// <summary>Gets the status number, the same value as StatusId.</summary>
		public Enum StatusNumber
		{
			get { return m_statusId; }
		}

		/// <summary>Gets the status number as an integer.</summary>
		[Obsolete("Obsoleted March 16th 2007.  Please use the StatusNumber property.")]
		public int ErrorNumber
		{
			get { return Convert.ToInt32(m_statusId); }
		}

		/// <summary>Gets the tag: the data elements of the formatting arguments, or a SCPI transaction.</summary>
		public object Tag
		{
			get { return m_tag; }
		}

		/// <summary>Gets the arguments of the custom message; status systems may format them in place.</summary>
		public object[] FormattingArguments
		{
			get { return m_formattingArguments; }
		}

		/// <summary>Gets or sets the session the item was published to.</summary>
		public SessionId SessionId
		{
			get { return m_sessionId; }
			set { m_sessionId = value; }
		}

		/// <summary>Gets or sets when a queue received the item.</summary>
		public DateTime TimeReceived
		{
			get { return m_timeReceived; }
			set { m_timeReceived = value; }
		}

		/// <summary>
		/// True when the status id's message resolves in the invariant culture, so the item can be queued
		/// without a lookup failing later.
		/// </summary>
		public bool IsQueueable
		{
			get { return new StatusSystem.ResourceId(m_statusId).IsQueueable; }
		}

		/// <summary>
		/// In debug builds, throws when the status id's message cannot be resolved.
		/// </summary>
		public void Validate()
		{
			new StatusSystem.ResourceId(m_statusId).Validate();
		}

		/// <summary>
		/// Gets the standard message of the status id.
		/// </summary>
		public string GetStandardStatusMessage(CultureInfo cultureInfo)
		{
			return new StatusSystem.ResourceId(m_statusId).GetString(cultureInfo, false);
		}

		/// <summary>
		/// Gets the custom message formatted with its arguments, or null when there is none.
		/// </summary>
		public string GetCustomStatusMessage(CultureInfo cultureInfo)
		{
			string format = m_customMessageId.GetString(cultureInfo, false);
			if (string.IsNullOrEmpty(format) || m_formattingArguments == null || m_formattingArguments.Length == 0)
			{
				return format;
			}
			return string.Format(cultureInfo, format, m_formattingArguments);
		}

		/// <summary>
		/// The number and message, as the status bar shows them.
		/// </summary>
		public override string ToString()
		{
			string message = GetStandardStatusMessage(CultureInfo.CurrentUICulture);
			string custom = GetCustomStatusMessage(CultureInfo.CurrentUICulture);
			if (!string.IsNullOrEmpty(custom))
			{
				message = string.IsNullOrEmpty(message) ? custom : message + "; " + custom;
			}
			return string.Format(CultureInfo.CurrentCulture, "{0}, {1}", Convert.ToInt32(m_statusId), message);
		}
	}
}
