using System;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// Data of an event about one session.
	/// </summary>
	public class SessionIdEventArgs : EventArgs
	{
		private SessionId m_sessionId;

		/// <summary>Creates the event data for the session.</summary>
		public SessionIdEventArgs(SessionId sessionId)
		{
			m_sessionId = sessionId;
		}

		/// <summary>Gets the session the event is about.</summary>
		public SessionId SessionId
		{
			get { return m_sessionId; }
		}
	}
}
