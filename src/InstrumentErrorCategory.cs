namespace Agilent.Cdf.Api
{
	/// <summary>
	/// The class of a status number: the hundreds digit of a negative SCPI number (-113 is a command
	/// error). Each category sets its own bit of the IEEE 488.2 standard event status register.
	/// </summary>
	internal enum InstrumentErrorCategory
	{
		/// <summary>-1xx, a command error.</summary>
		CommandError = 1,
		/// <summary>-2xx, an execution error.</summary>
		ExecutionError = 2,
		/// <summary>-3xx and every positive number, a device-dependent error.</summary>
		DeviceDependentError = 3,
		/// <summary>-4xx, a query error.</summary>
		QueryError = 4,
		/// <summary>-500, power on.</summary>
		PowerOn = 5,
		/// <summary>-600, user request.</summary>
		UserRequest = 6,
		/// <summary>-700, request control.</summary>
		RequestControl = 7,
		/// <summary>-800, operation complete.</summary>
		OperationComplete = 8
	}
}
