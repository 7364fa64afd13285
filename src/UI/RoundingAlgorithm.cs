using System;
using System.Globalization;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Rounds values to a precision, in decimal.
	/// </summary>
	internal class RoundingAlgorithm
	{
		private Precision m_precision;

		/// <summary>
		/// Creates the algorithm; a null precision leaves values unrounded.
		/// </summary>
		internal RoundingAlgorithm(Precision precision)
		{
			m_precision = precision;
		}

		/// <summary>
		/// Rounds <paramref name="x"/>. NaN and the infinities have no digits and are returned as
		/// they are.
		/// </summary>
		internal double Round(double x)
		{
			if (m_precision == null || double.IsNaN(x) || double.IsInfinity(x))
			{
				return x;
			}
			return DecimalString.Round(x, m_precision, CultureInfo.InvariantCulture);
		}
	}
}
