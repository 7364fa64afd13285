using System;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// A numeric constraint is either a datavalue.
    /// Use this type for constraints only.
    /// 
    /// If you provide a datavalue that is null, an exception will be thrown.
    /// </summary>
    public class NumericConstraint : ReferenceOrValue
    {
        /// <exception cref="System.ArgumentNullException">Thrown if value is null.</exception>
        private NumericConstraint(Object value)
            : base(value)
        {
            // This check runs after the base constructor, so a null reaches ReferenceOrValue
            // first.
            if (value == null)
            {
                throw new ArgumentNullException("value",
                    "NumericConstraint must be constructed with a non-null value.");
            }
        }

        /// <summary>
        /// Creates a NumericConstraint referencing the given data element
        /// </summary>
        /// <param name="reference">The data element to reference</param>
        public NumericConstraint(DoubleDataElement reference)
            : this((Object)reference) { }

        /// <summary>
        /// Creates a NumericConstraint using a number value.
        /// </summary>
        /// <param name="value">The value</param>
        public NumericConstraint(double value)
            : this((Object)value) { }

        #region ReferenceOrValue

        ///<exception cref="ArgumentNullException">Value is null</exception>
        public override ReferenceOrValue Create(object obj)
        {
            // Throws ArgumentNullException when obj is null.
            return new NumericConstraint(obj);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Note that if the value is a reference, there is a potential race condition.
        /// </summary>
        public double Value
        {
            get { return Convert.ToDouble(base.Value); }
        }

        /// <summary>
        /// Converts and returns the value of this instance as a double.
        /// Note that if the value is a reference, there is a potential race condition.
        /// </summary>
        /// <returns>the converted value</returns>
        public double ToDouble()
        {
            return Value;
        }

        /// <summary>
        /// Implicitly converts the input value to a double.
        /// </summary>
        /// <param name="constraint">NumericConstraint value to convert to a double</param>
        /// <returns>Reference to the double value of this ValueOrReference.</returns>
        /// <exception cref="ArgumentNullException">Argument is null.</exception>
        public static implicit operator double(NumericConstraint constraint)
        {
            // A null constraint is rejected here rather than becoming 0 or NaN.
            if (constraint == null)
            {
                throw new ArgumentNullException("constraint");
            }
            return constraint.ToDouble();
        }

        /// <summary>
        /// Implicitly converts the input double to a NumericConstraint object.
        /// </summary>
        /// <param name="value">Double value to convert to a NumericConstraint.</param>
        /// <returns>Reference to the new NumericConstraint value.</returns>
        public static implicit operator NumericConstraint(double value)
        {
            return new NumericConstraint(value);
        }

        /// <summary>
        /// Implicitly converts the input DataDouble to a NumericConstraint object.
        /// </summary>
        /// <param name="reference">The reference DataElement to convert to a NumericConstraint.</param>
        /// <returns>Reference to the new NumericConstraint value.</returns>
        public static implicit operator NumericConstraint(DoubleDataElement reference)
        {
            return new NumericConstraint(reference);
        }

        #endregion Public Members
    }
}
