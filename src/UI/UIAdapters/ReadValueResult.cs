using System;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// The <see cref="ReadValueMethod" /> used to read or poll a parameter
	/// value specified by the instrument implementor.
	/// </summary>
	/// <returns>
	/// A <see cref="ReadValueResult" /> of the specified UI element
	/// value that was read.
	/// </returns>
	[Obsolete("Look in the cache for any results.", true)]
	public class ReadValueResult
	{
	}
}
