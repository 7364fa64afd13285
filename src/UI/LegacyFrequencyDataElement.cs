using System;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Represents a legacy FrequencyDataElement with different accuracy and 
	/// precision values.
	/// </summary>
	public class LegacyFrequencyDataElement : FrequencyDataElement
	{
		/// <summary>
		/// Creates a new instance of a FrequencyDataElement.
		/// </summary>
		/// <param name="defaultValue">The default value of the new instance.</param>
		/// <param name="accuracy">The suggested accuracy in determining 
		/// equivalence.  <see cref="Accuracy"/></param>
		/// <param name="precision">The number of decimal places to round to.
		/// <see cref="BasicDataElement.Precision"/></param>
		/// <param name="nanAllowed">Indicates whether the NaN value is to be 
		/// allowed as a valid value.</param>
		/// <param name="minConstraint">The constraint for the minimum value.</param>
		/// <param name="maxConstraint">The constraint for the maximum value.</param>
		public LegacyFrequencyDataElement(double defaultValue, Accuracy accuracy, Precision precision, bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint)
			: base(defaultValue, accuracy, precision, nanAllowed, minConstraint, maxConstraint)
		{
		}

		/// <summary>
		/// Creates a new instance of a FrequencyDataElement.
		/// </summary>
		/// <param name="defaultValue">The default value of the new instance.</param>
		/// <param name="accuracy">The suggested accuracy in determining equivalence.  <see cref="Accuracy"/></param>
		/// <param name="precision">The number of decimal places to round to.  <see cref="BasicDataElement.Precision"/></param>
		/// <param name="minConstraint">The constraint for the minimum value.</param>
		/// <param name="maxConstraint">The constraint for the maximum value.</param>
		/// <remarks>Defaults to not allowing the NaN value.</remarks>
		public LegacyFrequencyDataElement(double defaultValue, Accuracy accuracy, Precision precision, NumericConstraint minConstraint, NumericConstraint maxConstraint)
			: this(defaultValue, accuracy, precision, false, minConstraint, maxConstraint)
		{
		}

		/// <summary>
		/// Creates a new instance of a FrequencyDataElement.
		/// </summary>
		/// <param name="defaultValue">The default value of the new instance.</param>
		/// <param name="accuracy">The suggested accuracy in determining 
		/// equivalence.  <see cref="Accuracy"/>.</param>
		/// <param name="precision">The number of decimal places to round to.
		/// <see cref="BasicDataElement.Precision"/></param>
		public LegacyFrequencyDataElement(double defaultValue, Accuracy accuracy, Precision precision)
			: this(defaultValue, accuracy, precision, false, Double.NegativeInfinity, Double.PositiveInfinity)
		{
		}
	}
}
