/*
 * An empty class marked obsolete as an error, so any code still using it fails to compile.
 */
using System;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// 
	/// </summary>
	[Obsolete("Status queues now return instances of StatusQueueItem.  Also, the static methods of ErrorInformation have now been moved to the StatusSystem class.  Obsoleted 3/22/07.", true)]
	public class ErrorInformation
	{
		public ErrorInformation() { }
	}
}
