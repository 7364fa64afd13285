using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI {
    /// <summary>
    /// Creates a base class for data elements that have no prefix conversions, but which have enumerated values for types of units.
    /// <para>
    /// For example, the same class is used for Volt and VoltsRms as units of AC voltage. Both must be on the same scale, so
    /// conversions are not required. In the AC voltmeter example, VoltAcDataElement derives from this class.
    /// </para>
    /// </summary>
    /// <remarks>
    /// This class is from the portable subset of the data access model and may
    /// only be used within an implementation of IInstrument,
    /// IPrivateInstrument, an indirect implementation of IInstrument or of
    /// IPrivateInstrument, or from an CA1000 macro.
    /// </remarks>
    public abstract class QuantityDataElement : DoubleDataElement {
        /// <summary>
        /// The middle dot and degree sign are allowed in unit suffixes, for example for products of
        /// units or for degrees.
        /// </summary>
        private const char MiddleDot = '\u00b7';
        private const char DegreeSign = '\u00b0';
        private Enum m_internalUnit;
        private IDictionary m_stepProviders;

        internal QuantityDataElement(double defaultValue, Enum internalUnit, Accuracy accuracy, Precision precision, bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint) : base(defaultValue, accuracy, precision, nanAllowed, minConstraint, maxConstraint) {
            // Checked after the base constructor has already run the default value through the
            // constraints, so it applies only once the rest is built.
            if (internalUnit == null) {
                throw new ArgumentNullException("internalUnit");
            }
            m_internalUnit = internalUnit;
        }

        /// <summary>
        /// Create a QuantityDataElement.
        /// </summary>
        /// <param name="defaultValue">The default value for the element.</param>
        /// <param name="internalUnit">The internal unit for the element.</param>
        /// <param name="accuracy">The accuracy to which this element can be set and read.</param>
        /// <param name="nanAllowed">Is a value of NaN allowed? Almost always false.</param>
        /// <param name="minConstraint">The limit on how small the element can be set to.</param>
        /// <param name="maxConstraint">The limit on how large the element can be set to.</param>
        protected QuantityDataElement(double defaultValue, Enum internalUnit, Accuracy accuracy, bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint) : this(defaultValue, internalUnit, accuracy, (Precision) accuracy, nanAllowed, minConstraint, maxConstraint) {
        }

        /// <summary>
        /// Create a fixed unit DataElement
        /// (nanAllowed == false).
        /// </summary>
        /// <param name="defaultValue">The default value for the element.</param>
        /// <param name="internalUnit">The internal unit for the element.</param>
        /// <param name="accuracy">The accuracy to which this element can be set and read.</param>
        /// <param name="minConstraint">The limit on how small the element can be set to.</param>
        /// <param name="maxConstraint">The limit on how large the element can be set to.</param>
        protected QuantityDataElement(double defaultValue, Enum internalUnit, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint) : this(defaultValue, internalUnit, accuracy, false, minConstraint, maxConstraint) {
        }

        /// <summary>
        /// Create a fixed unit DataElement
        /// (nanAllowed == false, minConstraint == double.NegativeInfinity,
        /// maxConstraint == double.PositiveInfinity).
        /// </summary>
        /// <param name="defaultValue">The default value for the element.</param>
        /// <param name="internalUnit">The internal unit for the element.</param>
        /// <param name="accuracy">The accuracy to which this element can be set and read.</param>
        protected QuantityDataElement(double defaultValue, Enum internalUnit, Accuracy accuracy) : this(defaultValue, internalUnit, accuracy, false, double.NegativeInfinity, double.PositiveInfinity) {
        }

        /// <summary>
        /// Supplies an INumericStepProvider that is the smallest step size
        /// as a function of value (absolute value or hysteresis) that is relevant.
        /// <para>If this property is not set, then the property from the parent
        /// class is used (this prevents the jog knob from changing units).</para>
        /// </summary>
        public override INumericStepProvider StepProvider {
            get {
                // Until SetStepProviders is called, the single provider from the base class is
                // used. After the call, a unit with no entry gives null.
                if (m_stepProviders == null) {
                    return base.StepProvider;
                }
                return (INumericStepProvider) StepProviders[InternalUnit];
            }
            set { base.StepProvider = value; }
        }

        /// <summary>
        /// Ensures that unit is in fact a unit.
        /// </summary>
        protected static Enum ValidateUnit(Enum unit, Type expectedType) {
            if (unit == null) {
                throw new ArgumentNullException("unit");
            }
            if (expectedType == null) {
                throw new ArgumentNullException("expectedType");
            }
            // The unit must be of the expected enum type, or of a type that type can be assigned
            // from.
            if (!(expectedType.IsAssignableFrom(unit.GetType()))) {
                throw new ArgumentException("Unit is the wrong type.");
            }
            // Also rejects undefined numeric casts such as (MyUnit)99.
            if (!(Enum.IsDefined(expectedType, unit))) {
                throw Utilities.CreateArgumentOutOfRangeException("unit", unit, "Unit value is not defined in enum.");
            }
            return unit;
        }

        /// <summary>
        /// Performs internal logic to determine if the parameter passed in is valid as a unit of measure.
        /// If there are exceptions to general rules, then derived classes must override this to perform
        /// those additional checks.
        /// </summary>
        /// <returns>
        /// <see langword="null" /> if unit is valid, otherwise a string that explains the reason for failure.
        /// </returns>
        protected virtual string CheckReferences(Enum unit) {
            if (unit == null) {
                throw new ArgumentNullException("unit");
            }
            // The default check accepts any value of the internal unit's enum type. Failures throw
            // instead of returning a message, so ValidateReferences gets a message only from
            // overrides.
            if (InternalUnit.GetType().IsAssignableFrom(unit.GetType())) {
                return null;
            }
            throw Utilities.CreateArgumentOutOfRangeException("unit", unit, "Not of the correct enum type.");
        }

        /// <summary>
        /// Test whether the parameter is valid within the context of this element.
        /// </summary>
        public bool IsValidUnit(Enum unit) {
            if (unit == null) {
                throw new ArgumentNullException("unit");
            }
            // Enum.IsDefined throws ArgumentException if the unit's enum type differs from the
            // internal unit's type, so it fails before CheckReferences runs.
            if (!(Enum.IsDefined(InternalUnit.GetType(), unit))) {
                throw Utilities.CreateArgumentOutOfRangeException("unit", unit, "Not a valid member of the enum.");
            }
            return CheckReferences(unit) == null;
        }

        /// <summary>
        /// Performs all logic to determine if the passed-in item should be a valid unit.
        /// Throws an exception if not.
        /// </summary>
        protected void ValidateReferences(Enum unit) {
            if (unit == null) {
                throw new ArgumentNullException("unit");
            }
            string message = CheckReferences(unit);
            if (message != null) {
                throw new InstrumentException(ScpiStatusNumber.InvalidSuffix, DataAccessCustomStrings.CannotPerformConversion, message, unit.ToString());
            }
        }

        /// <summary>
        /// Converts a value from its source unit to the internal unit.
        /// </summary>
        /// <param name="value">The initial value.</param>
        /// <param name="sourceUnit">The units from which to convert.</param>
        /// <returns>The converted value.</returns>
        public abstract double ConvertFrom(double value, Enum sourceUnit);

        /// <summary>
        /// Converts a value from its internal unit to the target unit.
        /// </summary>
        /// <param name="value">The initial value.</param>
        /// <param name="targetUnit">The units to which to convert.</param>
        /// <returns>The converted value.</returns>
        public abstract double ConvertTo(double value, Enum targetUnit);

        /// <summary>
        /// Gets the accuracy of the element at the given value.
        /// </summary>
        /// <param name="targetUnit">The unit in which to return the accuracy.</param>
        /// <returns>The accuracy.</returns>
        public abstract Accuracy GetAccuracy(Enum targetUnit);

        /// <summary>
        /// The units of the element.
        /// </summary>
        public Enum InternalUnit {
            get { return m_internalUnit; }
            internal set { m_internalUnit = value; }
        }

        /// <summary>
        /// Add in the step providers, which are associated with their
        /// units, which are the key.
        /// </summary>
        /// <param name="stepProviders">The step providers. The key values for the dictionary are the internal unit type.</param>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "This method does a lot of work including a copy, not just a simple set.")]
        public void SetStepProviders(ListDictionary stepProviders) {
            // The entries are copied, so later changes to the caller's dictionary do not affect
            // this element. Passing null leaves an empty map, which still turns on per-unit
            // lookup.
            m_stepProviders = new ListDictionary();
            if (stepProviders != null) {
                foreach (DictionaryEntry entry in stepProviders) {
                    // Add throws on a duplicate key, but a ListDictionary passed in cannot have
                    // duplicates.
                    m_stepProviders.Add(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// The step providers, which are associated with their
        /// units, which are the key.
        /// </summary>
        /// <returns>The step providers. The key values for the dictionary are the internal unit type.</returns>
        public IDictionary StepProviders {
            get { return m_stepProviders; }
        }

        /// <summary>
        /// Tests char to see if Scpi defines it as a legal suffix character.
        /// </summary>
        internal static bool IsSuffixChar(int peekedChar) {
            // A negative value is a reader's end-of-stream result, such as from Peek returning -1.
            if (peekedChar < 0) {
                return false;
            }
            // A checked cast makes a value above 0xFFFF throw OverflowException instead of
            // wrapping around.
            char ch = checked((char) peekedChar);

            switch (char.GetUnicodeCategory(ch)) {
                case UnicodeCategory.UppercaseLetter:
                case UnicodeCategory.LowercaseLetter:
                case UnicodeCategory.DecimalDigitNumber:
                case UnicodeCategory.OtherNumber:
                    return true;

                case UnicodeCategory.OtherSymbol:
                    return ch == DegreeSign;

                // The middle dot, '/' and '.' are in OtherPunctuation, so compound suffixes with
                // them are accepted.
                case UnicodeCategory.OtherPunctuation:
                    return (ch == MiddleDot) || (ch == '/') || (ch == '.');

                // A hyphen is allowed in suffixes.
                case UnicodeCategory.DashPunctuation:
                    return ch == '-';

                default:
                    return false;
            }
        }
    }
}
