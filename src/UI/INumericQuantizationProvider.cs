namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Moves an entered value onto the nearest value that an entry may take.
	/// </summary>
	public interface INumericQuantizationProvider
	{
		/// <summary>
		/// Returns the allowed value nearest to <paramref name="currentValue"/>.
		/// </summary>
		double AdjustValue(double currentValue);
	}
}
