using System;
using System.Globalization;
using System.Reflection;

namespace Agilent.Cdf.Api.UI {
    /// <summary>
    /// Creates a double with its own enum as a unit whose conversion isn't
    /// an issue. You would create one of these for counters and anything
    /// whose internal unit should be what's visible through the front panel.
    /// <para>
    /// If you impose a DataSet on top of this with nameGetter equal to this,
    /// things will work as expected.
    /// </para>
    /// </summary>
    /// <remarks>
    /// This class is from the portable subset of the data access model and may
    /// only be used within an implementation of IInstrument,
    /// IPrivateInstrument, an indirect implementation of IInstrument or of
    /// IPrivateInstrument, or from an CA1000 macro.
    /// </remarks>
    public class FixedUnitDataElement : QuantityDataElement, ISAExtensions {
        /// <summary>
        /// Returns the single value of the enum given as the unit type. Fields whose values are
        /// equal count once, so aliases of the same value are allowed. An empty enum or one with
        /// two distinct values throws.
        /// </summary>
        private static Enum GetFirstValue(Type enumType) {
            FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            Enum firstValue = DummyEnum.Unknown;
            int count = 0;
            foreach (FieldInfo field in fields) {
                // Enum fields are static, so GetValue takes a null instance.
                Enum value = (Enum) field.GetValue(null);
                if (count == 0) {
                    firstValue = value;
                    count++;
                }
                else if ((DummyEnum) value != (DummyEnum) firstValue) {
                    count++;
                }
            }
            // A count of 0 means the enum has no members.
            if (count != 1) {
                StatusQueueItem item = new StatusQueueItem(
                    StatusSeverity.Error, ScpiStatusNumber.SystemError, null, new StatusSystem.ResourceId(DataAccessCustomStrings.EnumMustHaveSingleValue), enumType.Name
                );
                string message = item.GetCustomStatusMessage(CultureInfo.CurrentUICulture);
                throw new InvalidOperationException(message);
            }
            return firstValue;
        }

        /// <summary>
        /// GetFirstValue runs before the base constructor, so a bad unit enum fails before any
        /// constraint or value is set up.
        /// </summary>
        internal FixedUnitDataElement(double defaultValue, Type enumType, Accuracy accuracy, Precision precision, bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint) : base(defaultValue, GetFirstValue(enumType), accuracy, precision, nanAllowed, minConstraint, maxConstraint) {
        }

        /// <summary>
        /// Create a FixedUnitDataElement.
        /// </summary>
        /// <param name="defaultValue">The default value for the element.</param>
        /// <param name="enumType">The type of the unit enum.</param>
        /// <param name="accuracy">The accuracy to which this element can be set and read.</param>
        /// <param name="nanAllowed">Is a value of NaN allowed? Almost always false.</param>
        /// <param name="minConstraint">The limit on how small the element can be set to.</param>
        /// <param name="maxConstraint">The limit on how large the element can be set to.</param>
        public FixedUnitDataElement(double defaultValue, Type enumType, Accuracy accuracy, bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint) : this(defaultValue, enumType, accuracy, (Precision) accuracy, nanAllowed, minConstraint, maxConstraint) {
        }

        /// <summary>
        /// Create a fixed unit DataElement
        /// (nanAllowed == false).
        /// </summary>
        /// <param name="defaultValue">The default value for the element.</param>
        /// <param name="enumType">The type of the unit enum.</param>
        /// <param name="accuracy">The accuracy to which this element can be set and read.</param>
        /// <param name="minConstraint">The limit on how small the element can be set to.</param>
        /// <param name="maxConstraint">The limit on how large the element can be set to.</param>
        public FixedUnitDataElement(double defaultValue, Type enumType, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint) : this(defaultValue, enumType, accuracy, false, minConstraint, maxConstraint) {
        }

        /// <summary>
        /// Create a fixed unit DataElement
        /// (nanAllowed == false, minConstraint == double.NegativeInfinity,
        /// maxConstraint == double.PositiveInfinity).
        /// </summary>
        /// <param name="defaultValue">The default value for the element.</param>
        /// <param name="enumType">The type of the unit enum.</param>
        /// <param name="accuracy">The accuracy to which this element can be set and read.</param>
        public FixedUnitDataElement(double defaultValue, Type enumType, Accuracy accuracy) : this(defaultValue, enumType, accuracy, false, double.NegativeInfinity, double.PositiveInfinity) {
        }

        /// <summary>
        /// Calculates not so much a conversion, as constrains the number to the right type.
        /// </summary>
        public override double ConvertFrom(double value, Enum sourceUnit) {
            // The one unit means there is no scaling. The value is passed through unchanged once
            // the unit is checked to be defined in the enum type.
            ValidateUnit(sourceUnit, InternalUnit.GetType());
            return value;
        }

        /// <summary>
        /// Calculates not so much calculating a conversion, as constraining the number to the right type.
        /// </summary>
        public override double ConvertTo(double value, Enum targetUnit) {
            ValidateUnit(targetUnit, InternalUnit.GetType());
            return value;
        }

        /// <summary>
        /// Gets the accuracy of the element at the given value.
        /// </summary>
        public override Accuracy GetAccuracy(Enum targetUnit) {
            // Accuracy does not depend on the unit, because the enum has only one value.
            ValidateUnit(targetUnit, InternalUnit.GetType());
            return Accuracy;
        }

        /// <summary>
        /// The unit can be replaced after construction; nothing here checks that it is the enum's
        /// single value.
        /// </summary>
        void ISAExtensions.SetInternalUnit(Enum unit) {
            InternalUnit = unit;
        }

        private enum DummyEnum {
            Unknown
        }
    }
}
