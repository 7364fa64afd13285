using System;

namespace Agilent.Cdf.Api.ApplicationFramework
{
	/// <summary>
	/// Carries the engine's status when a server starts or stops, or a session opens or closes.
	/// </summary>
	public class ScpiEngineStatusChangedEventArgs : EventArgs
	{
		private ScpiEngineStatus m_status;

		public ScpiEngineStatusChangedEventArgs(ScpiEngineStatus status)
		{
			m_status = status;
		}

		/// <summary>
		/// The status of every server of the engine.
		/// </summary>
		public ScpiEngineStatus Status
		{
			get { return m_status; }
		}
	}
}
