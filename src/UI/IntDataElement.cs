using System;
using System.Globalization;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A numeric data element holding a whole number. It stores a double rounded to no decimals
	/// and gives and takes an int outside; any numeric type is accepted in either direction.
	/// </summary>
	public class IntDataElement : DoubleDataElement
	{
		// Bit masks are refused instead of clipped when out of range.
		private bool m_isBitMask;

		/// <summary>
		/// Creates an element limited to the range of an int.
		/// </summary>
		public IntDataElement(int defaultValue)
			: this(defaultValue, int.MinValue, int.MaxValue)
		{
		}

		/// <summary>
		/// Creates an element whose values out of range are clipped, with a warning.
		/// </summary>
		public IntDataElement(int defaultValue, NumericConstraint minConstraint, NumericConstraint maxConstraint)
			: this(defaultValue, minConstraint, maxConstraint, false)
		{
		}

		/// <summary>
		/// Creates an element; if <paramref name="isBitMask"/> is true, values out of range are
		/// refused instead of clipped.
		/// </summary>
		public IntDataElement(int defaultValue, NumericConstraint minConstraint, NumericConstraint maxConstraint, bool isBitMask)
			: base(defaultValue, new FixedAccuracy(0), minConstraint, maxConstraint)
		{
			m_isBitMask = isBitMask;
		}

		/// <summary>
		/// The element's value.
		/// </summary>
		internal new int Value
		{
			get { return (int)Downcast(base.Value); }
			set { base.Value = value; }
		}

		/// <summary>
		/// The current minimum value.
		/// </summary>
		internal new int MinValue
		{
			get { return (int)Downcast(base.MinValue); }
		}

		/// <summary>
		/// The current maximum value.
		/// </summary>
		internal new int MaxValue
		{
			get { return (int)Downcast(base.MaxValue); }
		}

		/// <summary>
		/// Rounds any number to a whole one and constrains it to the limits; gives an int.
		/// </summary>
		internal override object Constrain(object valueToConstrain, SessionId sessionId)
		{
			if (valueToConstrain == null)
			{
				throw new ConstraintException(ScpiStatusNumber.SystemError, DataAccessCustomStrings.CannotConstrainNullValues);
			}
			double d = Round(Convert.ToDouble(valueToConstrain, CultureInfo.InvariantCulture));
			return (int)Constrain(d, sessionId, m_isBitMask);
		}

		/// <summary>
		/// Constrains an int; see <see cref="Constrain(object, SessionId)"/>.
		/// </summary>
		public int Constrain(int valueToConstrain, SessionId sessionId)
		{
			return (int)Constrain((object)valueToConstrain, sessionId);
		}

		internal override object Downcast(object value)
		{
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		internal override object Upcast(object value)
		{
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}
	}
}
