using System;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// Data of the event raised when a status that has a bit action defined is published.
	/// </summary>
	public class BitPublishedEventArgs : EventArgs
	{
		private Enum m_statusNumber;
		private BitAction m_bitAction;
		private object m_tag;

		/// <summary>Creates the event data.</summary>
		public BitPublishedEventArgs(Enum statusNumber, BitAction bitAction, object tag)
		{
			m_statusNumber = statusNumber;
			m_bitAction = bitAction;
			m_tag = tag;
		}

		/// <summary>Gets the published status.</summary>
		public Enum StatusNumber
		{
			get { return m_statusNumber; }
		}

		/// <summary>Gets what the status does to its bit.</summary>
		public BitAction BitAction
		{
			get { return m_bitAction; }
		}

		/// <summary>Gets the tag the status was published with.</summary>
		public object Tag
		{
			get { return m_tag; }
		}
	}
}
