namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// An accuracy of a number of significant digits, whatever the size of the value:
	/// RelativeAccuracy(3) rounds 1234.5678 to 1230.
	/// </summary>
	public class RelativeAccuracy : Accuracy
	{
		/// <summary>
		/// Creates an accuracy of <paramref name="significantDigits"/> significant digits.
		/// </summary>
		public RelativeAccuracy(int significantDigits)
			: base(significantDigits, int.MaxValue)
		{
		}
	}
}
