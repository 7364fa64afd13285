namespace Agilent.Cdf.Api
{
	/// <summary>
	/// The type of an entry in the device's event log, with the values of the native call.
	/// </summary>
	public enum EventLogEntryType
	{
		/// <summary>An error.</summary>
		Error = 1,
		/// <summary>A warning.</summary>
		Warning = 2,
		/// <summary>Information.</summary>
		Information = 4
	}
}
