namespace Agilent.Cdf.Api.ApplicationFramework
{
	/// <summary>
	/// The state of one SCPI server of the engine, as the GUI shows it.
	/// </summary>
	public class ScpiServerStatus
	{
		private bool m_isRunning;
		private string m_statusMessage;
		private int m_numberOfActiveSessions;

		/// <summary>
		/// True while the server is started.
		/// </summary>
		public bool IsRunning
		{
			get { return m_isRunning; }
			internal set { m_isRunning = value; }
		}

		/// <summary>
		/// The text reported when the server was last started or stopped.
		/// </summary>
		public string StatusMessage
		{
			get { return m_statusMessage; }
			internal set { m_statusMessage = value; }
		}

		/// <summary>
		/// The number of connections the server is serving now.
		/// </summary>
		public int NumberOfActiveSessions
		{
			get { return m_numberOfActiveSessions; }
			internal set { m_numberOfActiveSessions = value; }
		}
	}
}
