namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// An accuracy of a fixed number of digits after the decimal point, whatever the size of the
	/// value: FixedAccuracy(2) rounds 1234.5678 to 1234.57.
	/// </summary>
	public class FixedAccuracy : Accuracy
	{
		/// <summary>
		/// Creates an accuracy of <paramref name="fixedDigits"/> digits after the decimal point.
		/// </summary>
		public FixedAccuracy(int fixedDigits)
			: base(int.MaxValue, fixedDigits)
		{
		}
	}
}
