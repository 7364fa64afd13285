namespace Agilent.Cdf.Api
{
	/// <summary>
	/// Event ids that group the entries of the device's event log by what the program was doing.
	/// </summary>
	internal static class EventLogCategory
	{
		/// <summary>Starting up or shutting down a service.</summary>
		public const int StartupAndShutdown = 2;
	}
}
