namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Supplies the value that lies a number of steps away from a current value.
	/// </summary>
	public interface INumericStepProvider
	{
		/// <summary>
		/// Returns the value <paramref name="stepCount"/> steps (up if positive, down if negative)
		/// from <paramref name="currentValue"/>.
		/// </summary>
		double GetNextValue(double currentValue, int stepCount);
	}
}
