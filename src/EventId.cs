namespace Agilent.Cdf.Api
{
	/// <summary>
	/// The framework's event ids in the device's event log: 0 to 9, as EventLogHelper.WriteEntry accepts.
	/// </summary>
	public enum EventId
	{
		/// <summary>No particular event.</summary>
		Unspecified = 0,
		/// <summary>An exception nobody expected was caught.</summary>
		UnexpectedException = 1,
		/// <summary>Diagnostic output.</summary>
		Diagnostic = 4
	}
}
