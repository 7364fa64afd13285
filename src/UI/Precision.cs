namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The number of digits to which a value is rounded: at most SignificantDigits digits in all,
	/// and at most FixedDigits digits after the decimal point. int.MaxValue means no limit.
	/// </summary>
	public class Precision
	{
		private int m_significantDigits;
		private int m_fixedDigits;

		/// <summary>
		/// Creates a precision.
		/// </summary>
		/// <param name="significantDigits">The most significant digits kept (int.MaxValue: no limit).</param>
		/// <param name="fixedDigits">The most digits kept after the decimal point (int.MaxValue: no limit).</param>
		public Precision(int significantDigits, int fixedDigits)
		{
			m_significantDigits = significantDigits;
			m_fixedDigits = fixedDigits;
		}

		/// <summary>
		/// The most significant digits kept.
		/// </summary>
		public int SignificantDigits
		{
			get { return m_significantDigits; }
		}

		/// <summary>
		/// The most digits kept after the decimal point.
		/// </summary>
		public int FixedDigits
		{
			get { return m_fixedDigits; }
		}
	}
}
