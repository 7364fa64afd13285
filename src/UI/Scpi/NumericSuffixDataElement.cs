/*
 * Checks SCPI header numeric suffixes against a range and reports values outside it as SCPI
 * "Header suffix out of range" instrument errors. The range comes from a wrapped IntDataElement.
 * When built from a maximum, its minimum comes from a separate IntDataElement that starts at 1,
 * and the ISAExtensions hook sets that element to 0. Constrain tests the maximum first, then the
 * minimum, and only then lets the wrapped element apply its own constraint.
 */
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>
	/// An IntDataElement that is used to check for illegal numeric suffixes.  It can be configured
	/// to throw the proper SCPI "Header suffix out of range" error if an illegal value is parsed.
	/// </summary>
    public class NumericSuffixDataElement : TransientDataElement, ISAExtensions
	{
        private IntDataElement m_value;
        private IntDataElement m_minValueDataElement;

        internal IntDataElement InternalValue
        {
            get { return m_value; }
        }
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="maxConstraint">Allowable maximum</param>
        public NumericSuffixDataElement(int maxConstraint)
        {
            // m_value gets this element as its minimum constraint, and the ISAExtensions hook
            // changes this element's Value rather than rebuilding m_value.
            m_minValueDataElement = new IntDataElement(1);
            m_value = new IntDataElement(m_minValueDataElement.Value, m_minValueDataElement, maxConstraint);
        }

        public NumericSuffixDataElement(IntDataElement dataElement)
        {
            m_value = dataElement;
        }

        void ISAExtensions.SetNumericSuffixMinimumToIllegalValueOfZero()
        {
            m_minValueDataElement.Value = 0;
        }

        public int MinValue
        {
            get
            {
                return m_value.MinValue;
            }
        }
		
        public int MaxValue
        {
            get
            {
                return m_value.MaxValue;
            }
        }

        internal override object Constrain(object valueToConstrain, SessionId sessionId)
        {
            int intValueToConstrain = (int)valueToConstrain;
            // Example: with maxConstraint 4 and the default minimum 1, a suffix of 5 fails here
            // and the error text carries 5 and 4, while a suffix of 0 fails the next test instead.
            if (intValueToConstrain > MaxValue)
            {
                throw new InstrumentException(ScpiStatusNumber.HeaderSuffixOutOfRange, ScpiCustomStrings.NumericSuffixMaximumExceeded, intValueToConstrain.ToString(Scpi.CultureInfo), MaxValue.ToString(Scpi.CultureInfo));
            }
            else if (intValueToConstrain < MinValue)
            {
                throw new InstrumentException(ScpiStatusNumber.HeaderSuffixOutOfRange, ScpiCustomStrings.NumericSuffixMinimumExceeded, intValueToConstrain.ToString(Scpi.CultureInfo), MinValue.ToString(Scpi.CultureInfo));
            }
            // Only values already inside MinValue..MaxValue reach the wrapped element's own
            // Constrain.
            intValueToConstrain = m_value.Constrain(intValueToConstrain, sessionId);
            return intValueToConstrain;
        }

		public int Constrain(int valueToConstrain, SessionId sessionId)
		{
			// The typed overload boxes and unboxes through the object version, so both share the
			// same range checks and errors.
			return (int)this.Constrain((object)valueToConstrain, sessionId);
		}
	}
}
