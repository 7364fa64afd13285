namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A step provider whose steps are a fixed sequence of values, the natural stopping points of
	/// an entry.
	/// </summary>
	public interface INumericSequenceProvider : INumericStepProvider
	{
	}
}
