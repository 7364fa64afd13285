/*
 * Describes an angle whose internal unit is radians when it is built through the public
 * constructors, and converts between radians and degrees on request. ConvertFrom and ConvertTo
 * pass the requested unit through ValidateUnit and then switch on it. GetAccuracy returns the
 * stored accuracy unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Cdf.Api.UnitConversions;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// Represents an angle data element.
    /// </summary>
    public class AngleDataElement : QuantityDataElement 
    {
        #region Constructors
        /// <summary>
        /// Only subclasses can choose the internal unit, yet the conversions below still treat
        /// Radian as the identity case.
        /// </summary>
        protected AngleDataElement(double defaultValue, Enum internalUnit,
            Accuracy accuracy, bool nanAllowed,
            NumericConstraint minConstraint,
            NumericConstraint maxConstraint)
            : base(defaultValue, internalUnit, accuracy, nanAllowed, minConstraint, maxConstraint) { }

        public AngleDataElement(double defaultValue, Accuracy accuracy, bool nanAllowed,
            NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : this(defaultValue, AngleUnit.Radian,
            accuracy, nanAllowed, minConstraint, maxConstraint) { }

        public AngleDataElement(double defaultValue, Accuracy accuracy,
            NumericConstraint minConstraint, NumericConstraint maxConstraint)
            : this(defaultValue, accuracy, false, minConstraint, maxConstraint) { }

        /// <summary>
        /// Sets no range limit by using negative and positive infinity as the constraints, and
        /// rejects NaN.
        /// </summary>
        public AngleDataElement(double defaultValue, Accuracy accuracy)
            : this(defaultValue, accuracy, false,
            (NumericConstraint)double.NegativeInfinity, (NumericConstraint)double.PositiveInfinity) { }
        #endregion

        #region QuantityDataElement overrides
        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException"><c>sourceUnit</c> is not a valid AngleUnit</exception>
        public override double ConvertFrom(double value, Enum sourceUnit)
        {
            // Converts a value given in sourceUnit into radians: 180 in Degree becomes π, and a
            // Radian value is returned as it is. Any AngleUnit value other than these two reaches
            // the default branch and throws.
            AngleUnit angleUnit = (AngleUnit)ValidateUnit(sourceUnit, typeof(AngleUnit));
            switch (angleUnit)
            {
                case AngleUnit.Radian:
                    return value;
                case AngleUnit.Degree:
                    return ConvertAngle.DegreeToRadian(value);
                default:
                    throw new ArgumentOutOfRangeException("sourceUnit");
            }
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException"> <c>targetUnit</c> is not a valid <see cref="AngleUnit"/> </exception>
        public override double ConvertTo(double value, Enum targetUnit)
        {
            // The inverse of ConvertFrom: π radians asked for in Degree gives 180.
            AngleUnit angleUnit = (AngleUnit)ValidateUnit(targetUnit, typeof(AngleUnit));
            switch (angleUnit)
            {
                case AngleUnit.Radian:
                    return value;
                case AngleUnit.Degree:
                    return ConvertAngle.RadianToDegree(value);
                default:
                    throw new ArgumentOutOfRangeException("targetUnit");
            }
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentOutOfRangeException"><c>targetUnit</c> is not a valid AngleUnit</exception>
        public override Accuracy GetAccuracy(Enum targetUnit)
        {
            // The unit is still checked through ValidateUnit, as in the conversions, although the
            // accuracy returned does not depend on it.
            ValidateUnit(targetUnit, typeof(AngleUnit));
            return Accuracy; // No unit conversion is required.
        } 
        #endregion
    }
}
