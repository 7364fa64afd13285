namespace Agilent.Cdf.Api.Physics.Server
{
	/// <summary>
	/// The kinds of events the physics server queues to its event thread.
	/// </summary>
	internal enum EventID
	{
		Completion,
		ProgressChanged,
		CapabilityChanged,
		CapabilityReady,
		TriggerStateChanged
	}
}
