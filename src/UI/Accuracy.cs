namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The precision to which a value can be set and read; see <see cref="FixedAccuracy"/> and
	/// <see cref="RelativeAccuracy"/>.
	/// </summary>
	public abstract class Accuracy : Precision
	{
		/// <summary>
		/// Creates an accuracy.
		/// </summary>
		protected Accuracy(int significantDigits, int fixedDigits)
			: base(significantDigits, fixedDigits)
		{
		}
	}
}
