/*
 * Stores temperatures in an internal unit, Kelvin for every public constructor, and converts
 * values to and from Celsius and Fahrenheit through ConvertTemperature. The constructors chain
 * downwards, defaulting nanAllowed to false and the limits to negative and positive infinity.
 * Every unit request is first checked by QuantityDataElement.ValidateUnit against the
 * TemperatureUnit type, while the accuracy is reported unchanged for any unit.
 */
using System;

namespace Agilent.Cdf.Api.UI
{
    using Agilent.Cdf.Api.UnitConversions;

    /// <summary>
    /// This class is a data element with an internal unit of Temperature.
    /// 
    /// Temperature is a pure ratio unit, and is units are proportional to each other.
    /// Unlike logarithmic units.  For example, 2 Kelvin is twice as much as 1 Kelvin, 
    /// and minus 300 Kelvin is unphysical;40 degrees celsius is not twice as much
    /// as as 20 degrees celsius.
    /// </summary>
    public class TemperatureDataElement : QuantityDataElement
    {
        #region Constructor

        /// <summary>
        /// Lets derived types choose the internal unit; the public constructors below all pass
        /// Kelvin.
        /// </summary>
        protected TemperatureDataElement(double defaultValue, Enum internalUnit,
                               Accuracy accuracy,
                               bool nanAllowed,
                               NumericConstraint minConstraint,
                               NumericConstraint maxConstraint)
            : base(
                defaultValue: defaultValue,
                internalUnit: internalUnit,
                accuracy: accuracy,
                nanAllowed: nanAllowed,
                minConstraint: minConstraint,
                maxConstraint: maxConstraint)
        { }

        public TemperatureDataElement(double defaultValue,
                                Accuracy accuracy,
                                bool nanAllowed,
                                NumericConstraint minConstraint,
                                NumericConstraint maxConstraint)
            : this(defaultValue: defaultValue,
                   internalUnit: TemperatureUnit.Kelvin,
                   accuracy: accuracy,
                   nanAllowed: nanAllowed,
                   minConstraint: minConstraint,
                   maxConstraint: maxConstraint)
        { }

        /// <summary>
        /// Same as the constructor above with nanAllowed fixed to false.
        /// </summary>
        public TemperatureDataElement(double defaultValue,
                                Accuracy accuracy,
                                NumericConstraint minConstraint,
                                NumericConstraint maxConstraint)
            : this(defaultValue: defaultValue,
                   accuracy: accuracy,
                   nanAllowed: false,
                   minConstraint: minConstraint,
                   maxConstraint: maxConstraint)
        { }

        /// <summary>
        /// The infinities become NumericConstraint values through the implicit conversion from
        /// double, so the value is unbounded.
        /// </summary>
        public TemperatureDataElement(double defaultValue,
                                Accuracy accuracy)
            : this(defaultValue: defaultValue,
                   accuracy: accuracy,
                   nanAllowed: false,
                   minConstraint: double.NegativeInfinity,
                   maxConstraint: double.PositiveInfinity)
        { }

        #endregion

        #region DataElement members

        public override double ConvertFrom(double value, Enum sourceUnit)
        {
           // ValidateUnit checks that the unit belongs to TemperatureUnit before the cast.
           TemperatureUnit unit = (TemperatureUnit)QuantityDataElement.ValidateUnit(sourceUnit, typeof(TemperatureUnit));

           switch (unit)
            {
               case TemperatureUnit.Kelvin:
                   // Kelvin input is already in the stored unit and is returned unchanged.
                   return (double)value;
               case TemperatureUnit.Celsius:
                   return ConvertTemperature.CelsiusToKelvin(value);
               case TemperatureUnit.Fahrenheit:
                   return ConvertTemperature.FahrenheitToKelvin(value);
               default:
                   // Reached by a TemperatureUnit value other than the three handled cases.
                   throw new ArgumentOutOfRangeException("sourceUnit");
            }
        }

        public override double ConvertTo(double value, Enum targetUnit)
        {
            // The inverse of ConvertFrom: the stored Kelvin value is turned into the requested
            // unit.
            TemperatureUnit kunit = (TemperatureUnit)QuantityDataElement.ValidateUnit(targetUnit, typeof(TemperatureUnit));
            switch (kunit)
            {
                case TemperatureUnit.Kelvin:
                    return value;
                case TemperatureUnit.Celsius:
                    return ConvertTemperature.KelvinToCelsius(value);
                case TemperatureUnit.Fahrenheit:
                    return ConvertTemperature.KelvinToFahrenheit(value);
                default:
                    throw new ArgumentOutOfRangeException("targetUnit");
            }
        }

        /// <summary>
        /// The unit is only checked for null and not validated; the same Accuracy is returned for
        /// every unit.
        /// </summary>
        public override Accuracy GetAccuracy(Enum targetUnit)
        {
            if (targetUnit == null)
            {
                throw new ArgumentNullException("targetUnit");
            }
            return Accuracy;
        }

        #endregion
    }
}
