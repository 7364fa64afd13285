using System;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// Represents a specific BasicDataElement instance that contains Frequency 
    /// values.
    /// </summary>
    public class FrequencyDataElement : FixedUnitDataElement
    {
		/// <summary>
		/// Creates a new instance of a FrequencyDataElement and 
		/// allows specifying a specific precision separate from accuracy 
		/// (for legacy reasons.)
		/// </summary>
		/// <param name="defaultValue">The default value of the new instance.</param>
		/// <param name="accuracy">The suggested accuracy in determining equivalence.
		/// <see cref="BasicDataElement.Accuracy"/></param>
		/// <param name="precision">The number of decimal places to round to.
		/// <see cref="BasicDataElement.Precision"/></param>
		/// <param name="nanAllowed">Indicates whether the NaN value is to be 
		/// allowed as a valid value.</param>
		/// <param name="minConstraint">The constraint for the minimum value.</param>
		/// <param name="maxConstraint">The constraint for the maximum value.</param>
		internal FrequencyDataElement(double defaultValue, Accuracy accuracy, Precision precision, bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint)
			: base(
				defaultValue, 
				typeof(FrequencyUnit),
				accuracy, 
				precision, 
				nanAllowed,
				minConstraint, 
				maxConstraint)
		{
		}

		/// <summary>
		/// Creates a new instance of a FrequencyDataElement.
		/// </summary>
		/// <param name="defaultValue">The default value of the new instance.</param>
		/// <param name="accuracy">The suggested accuracy and precision in 
		/// determining equivalence.  <see cref="BasicDataElement.Accuracy"/> and 
		/// <see cref="BasicDataElement.Precision"/></param>
		/// <param name="nanAllowed">Indicates whether the NaN value is to be 
		/// allowed as a valid value.</param>
		/// <param name="minConstraint">The constraint for the minimum value.</param>
		/// <param name="maxConstraint">The constraint for the maximum value.</param>
		public FrequencyDataElement(double defaultValue, Accuracy accuracy, bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint)
			: this(defaultValue, accuracy, accuracy, nanAllowed, minConstraint, maxConstraint)
		{
		}
		
		/// <summary>
		/// Creates a new instance of a FrequencyDataElement.
		/// </summary>
		/// <param name="defaultValue">The default value of the new instance.</param>
		/// <param name="accuracy">The suggested accuracy and precision in 
		/// determining equivalence.  <see cref="BasicDataElement.Accuracy"/> and 
		/// <see cref="BasicDataElement.Precision"/></param>
		/// <param name="minConstraint">The constraint for the minimum value.</param>
		/// <param name="maxConstraint">The constraint for the maximum value.</param>
		/// <remarks>Defaults to not allowing the NaN value.</remarks>
		public FrequencyDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint)
			: this(defaultValue, accuracy, false, minConstraint, maxConstraint)
		{
		}

        /// <summary>
        /// Creates a new instance of a FrequencyDataElement.
        /// </summary>
        /// <param name="defaultValue">The default value of the new instance.</param>
        /// <param name="accuracy">The suggested accuracy and precision in 
        /// determining equivalence.  <see cref="BasicDataElement.Accuracy"/> and 
        /// <see cref="BasicDataElement.Precision"/></param>
        /// <remarks>Defaults to not allowing the NaN value.</remarks>
        public FrequencyDataElement(double defaultValue, Accuracy accuracy)
			: this(defaultValue, accuracy, false, Double.NegativeInfinity, Double.PositiveInfinity)
		{
		}
	}
}
