using System;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI {
    /// <summary>
    /// Defines a numeric data element.
    /// <para>A common pattern for declaring these elements is as follows:
    /// <list type="number">
    /// <item><description>Declare a private field of type DoubleDataElement.</description></item>
    /// <item><description>Declare a private read-only member of a type that derives from DoubleDataElementFactory.</description></item>
    /// <item><description>Declare a public property that reads from the private field. The value is set using the InitialValue method.</description></item>
    /// <item><description>Declare a public property that reads and writes the private field.</description></item>
    /// </list>
    /// </para>
    /// </summary>
    /// <remarks>
    /// This class is from the portable subset of the data access model and may
    /// only be used within an implementation of IInstrument,
    /// IPrivateInstrument, an indirect implementation of IInstrument or of
    /// IPrivateInstrument, or from an CA1000 macro.
    /// </remarks>
    public class DoubleDataElement : DataElement, ISAExtensions {
        private Accuracy m_accuracy;
        private Precision m_precision;
        private bool m_nanAllowed;
        private INumericStepProvider m_stepProvider;
        private INumericQuantizationProvider m_quantizationProvider;
        private RoundingAlgorithm m_roundingAlgorithm;
        private NumericConstraint m_minConstraint;
        private NumericConstraint m_maxConstraint;

        /// <summary>
        /// Constraints are checked before any field is set, so a null or out-of-range limit throws
        /// before event handlers are attached and nothing is left half-built.
        /// </summary>
        internal DoubleDataElement(double defaultValue, Accuracy accuracy, Precision precision, bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint) : base(defaultValue) {
            if (minConstraint == null) {
                throw new ArgumentNullException("minConstraint");
            }
            if (maxConstraint == null) {
                throw new ArgumentNullException("maxConstraint");
            }
            // Only fixed limits are checked here; a dynamic limit's value can change later, so it
            // is not validated at construction.
            if (!maxConstraint.IsDynamic) {
                // CheckConstraint lets a true infinity through but rejects NaN and any value at or
                // beyond the IEEE 488 codes, so a finite limit can never be mistaken for an
                // infinity or NaN code.
                maxConstraint = CheckConstraint(maxConstraint.Value);
            }
            if (!minConstraint.IsDynamic) {
                minConstraint = CheckConstraint(minConstraint.Value);
            }

            m_accuracy = accuracy;
            m_precision = precision;
            m_nanAllowed = nanAllowed;
            m_minConstraint = minConstraint;
            m_maxConstraint = maxConstraint;
            // The rounding object is built from the precision just stored, so both fields must be
            // set before it.
            m_roundingAlgorithm = new RoundingAlgorithm(m_precision);
            // The default value is run through the same range check as user input, with the fatal
            // session, so a default that is NaN (when NaN is not allowed) or out of range is
            // caught at construction; the result is discarded.
            ConstrainDouble(defaultValue, SessionId.FatalConstraintSessionId, false);
            // Subscribing last means the element is fully initialized before a limit change can
            // call ReConstrain.
            m_minConstraint.ValueChanged += ReConstrain;
            m_maxConstraint.ValueChanged += ReConstrain;
        }

        /// <summary>
        /// Create a DoubleDataElement.
        /// </summary>
        /// <param name="defaultValue">The default value for the element.</param>
        /// <param name="accuracy">The accuracy to which this element can be set and read.</param>
        /// <param name="nanAllowed">Is a value of NaN allowed? Almost always false.</param>
        /// <param name="minConstraint">The limit on how small the element can be set to.</param>
        /// <param name="maxConstraint">The limit on how large the element can be set to.</param>
        public DoubleDataElement(double defaultValue, Accuracy accuracy, bool nanAllowed, NumericConstraint minConstraint, NumericConstraint maxConstraint) : this(defaultValue, accuracy, (Precision) accuracy, nanAllowed, minConstraint, maxConstraint) {
        }

        /// <summary>
        /// Create a DoubleDataElement (nanAllowed == false).
        /// </summary>
        /// <param name="defaultValue">The default value for the element.</param>
        /// <param name="accuracy">The accuracy to which this element can be set and read.</param>
        /// <param name="minConstraint">The limit on how small the element can be set to.</param>
        /// <param name="maxConstraint">The limit on how large the element can be set to.</param>
        public DoubleDataElement(double defaultValue, Accuracy accuracy, NumericConstraint minConstraint, NumericConstraint maxConstraint) : this(defaultValue, accuracy, false, minConstraint, maxConstraint) {
        }

        /// <summary>
        /// Create a relatively unconstrained DoubleDataElement
        /// (nanAllowed == false, minConstraint == double.NegativeInfinity,
        /// maxConstraint == double.PositiveInfinity).
        /// </summary>
        /// <param name="defaultValue">The default value for the element.</param>
        /// <param name="accuracy">The accuracy to which this element can be set and read.</param>
        public DoubleDataElement(double defaultValue, Accuracy accuracy) : this(defaultValue, accuracy, false, double.NegativeInfinity, double.PositiveInfinity) {
        }

        /// <summary>
        /// The accuracy to which this element can be set and read.
        /// </summary>
        public Accuracy Accuracy {
            get { return m_accuracy; }
        }

        /// <summary>
        /// The precision to which values are set.
        /// </summary>
        internal Precision Precision {
            get { return m_precision; }
        }
        
        /// <summary>
        /// Is the special double value, double.NaN, allowed?
        /// </summary>
        public bool NanAllowed {
            get { return m_nanAllowed; }
        }
        
        /// <summary>
        /// Supplies an INumericStepProvider that is the smallest step size
        /// as a function of value (absolute value or hysteresis) that is relevant.
        /// <para>If the EntryQuantizer property is non-null, the StepProvider
        /// must implement INumericSequenceProvider, and be consistent with
        /// the EntryQuantizer.</para>
        /// </summary>
        public virtual INumericStepProvider StepProvider {
            get { return m_stepProvider; }
            set {
                m_stepProvider = value;
                ValidateStepProvider(m_stepProvider);
            }
        }

        /// <summary>
        /// Supplies an entry sequence (absolute value and hysteresis) that must
        /// be natural "stopping points" when adjusting the value upward and
        /// downward.
        /// <para>If the EntryQuantizer property is non-null, the StepProvider
        /// must implement INumericSequenceProvider, and be consistent with
        /// the EntryQuantizer.</para>
        /// </summary>
        internal virtual INumericQuantizationProvider EntryQuantizer {
            get { return m_quantizationProvider; }
            set {
                m_quantizationProvider = value;
                ValidateStepProvider(m_stepProvider);
            }
        }

        /// <summary>
        /// Rule: when an EntryQuantizer is set, any step provider must also be an
        /// INumericSequenceProvider. Both setters call this, so the order in which the two are
        /// assigned does not matter.
        /// </summary>
        private void ValidateStepProvider(INumericStepProvider StepProvider) {
            if ((EntryQuantizer != null) && (StepProvider != null) && !(StepProvider is INumericSequenceProvider)) {
                throw new ArgumentException("Must implement INumericSequenceProvider if EntryQuantizer is specified.", "StepProvider");
            }
        }

        /// <summary>
        /// The element's value as a double.
        /// </summary>
        internal double Value {
            get { return (double) base.Value; }
            set { base.Value = value; }
        }

        /// <summary>
        /// Sets the factory default value, which is the value the element
        /// takes after autoconform or factory preset, and remains until the
        /// next autoconform or factory reset or CurrentDefaultValue is set. The
        /// responsibility for conforming the value to the other configuration
        /// items is left up to the client. Throws an exception if the value is
        /// outside the constraints on the element.
        /// </summary>
        internal double FactoryDefaultValue {
            get { return (double) base.FactoryDefaultValue; }
            set { base.FactoryDefaultValue = value; }
        }

        /// <summary>
        /// The current default value, which is the value the element takes after
        /// most factory resets and after *RST. The responsibility for conforming
        /// the value to the other configuration items is left up to the client.
        /// Throws an exception if the value is outside the constraints on the
        /// element.
        /// </summary>
        internal double CurrentDefaultValue {
            get { return (double) base.CurrentDefaultValue; }
        }

        /// <summary>
        /// May throw an InstrumentException.
        /// Constrain the value to the constraints, regardless of the setting
        /// of any autoconformation flags. Handle backdoor values.
        /// <paramref name="sessionId"/> may not be <see langword="null"/>.
        /// The return type is double so that the value can be constrained before
        /// being sent to the instrument and handle the special numbers with the add'l
        /// range.
        /// <para>May generate warning status (through the sessionId).</para>
        /// </summary>
        /// <param name="valueToConstrain">The value to be constrained.</param>
        /// <param name="sessionId">If the return value is not what was requested,
        /// the reason why is reported to this session. If null, generates a fatal
        /// constraint error (only from subclasses developed in the company).</param>
        internal override object Constrain(object valueToConstrain, SessionId sessionId) {
            // The boxed value must be a double; any other boxed type throws InvalidCastException
            // at the unbox.
            object temp = Constrain((double) valueToConstrain, sessionId);
            return temp;
        }

        /// <summary>
        /// May throw an InstrumentException.
        /// Constrain the value to the constraints, regardless of the setting
        /// of any autoconformation flags. Handle backdoor values.
        /// <paramref name="sessionId"/> may not be <see langword="null"/>.
        /// <para>May generate warning status (through the sessionId).</para>
        /// </summary>
        /// <param name="valueToConstrain">The value to be constrained.</param>
        /// <param name="sessionId">If the return value is not what was requested,
        /// the reason why is reported to this session. If null, generates a fatal
        /// constraint error (only from subclasses developed in the company).</param>
        public double Constrain(double valueToConstrain, SessionId sessionId) {
            // Base constraints are applied first; their result then gets the IEEE 488 mapping, NaN
            // check and min/max clipping.
            object temp = base.Constrain(valueToConstrain, sessionId);
            return ConstrainDouble((double) temp, sessionId, false);
        }

        /// <summary>
        /// Internal version that rejects out-of-range values instead of clipping them, for bit mask elements.
        /// </summary>
        internal double Constrain(double valueToConstrain, SessionId sessionId, bool isBitMask) {
            object temp = base.Constrain(valueToConstrain, sessionId);
            return ConstrainDouble((double) temp, sessionId, isBitMask);
        }

        private double ConstrainDouble(double d, SessionId sessionId, bool isBitMask) {
            // Null is rejected even though the docs mention a null session, because clipping
            // warnings are published through the session.
            if (sessionId == null) {
                throw new ArgumentNullException("sessionId");
            }
            double min = MinValue;
            double max = MaxValue;
            // A dynamic limit can cross the other one; a reversed range is an error instead of
            // being clipped to an arbitrary limit.
            if (max < min) {
                string message = string.Format(
                    "The MaxValue of {0} is less than the MinValue of {1}.",
                    max,
                    min
                );
                throw new InvalidOperationException(message);
            }
            // Incoming values at or above 9.9E37 are IEEE 488 codes: exactly 9.91E37 means NaN and
            // anything else there means +infinity. For example, 9.95E37 becomes
            // double.PositiveInfinity.
            if (d >= Ieee488.PositiveInfinity) {
                if (d == Ieee488.NaN) {
                    d = double.NaN;
                }
                else {
                    d = double.PositiveInfinity;
                }
            }
            else if (d <= Ieee488.NegativeInfinity) {
                d = double.NegativeInfinity;
            }
            // This check comes after the code mapping so that a 9.91E37 input is also rejected
            // when NaN is not allowed. A NaN that is allowed fails both comparisons below and is
            // returned unclipped.
            if (double.IsNaN(d) && !NanAllowed) {
                throw new ConstraintException(
                    ScpiStatusNumber.IllegalParameterValue, DataAccessCustomStrings.NanNotAllowed
                );
            }
            if (d < min) {
                // Bit masks are rejected instead of clipped, because clipping would turn on or off
                // bits that were never asked for.
                if (isBitMask) {
                    throw new ConstraintException(ScpiStatusNumber.DataOutOfRange, DataAccessCustomStrings.ValueLessThanMin, d, min);
                } else {
                    // Plain values are clipped with a warning. For example, with min 0, an input
                    // of -5 is published as clipped and 0 is returned.
                    sessionId.Publish(
                        new DataElement[] { this, this }, StatusSeverity.Warning, ScpiStatusNumber.DataOutOfRange, DataAccessCustomStrings.ValueClippedToMin, d, MinValue
                    );
                    // Assign from the local min read at the top, not from MinValue again, so a
                    // dynamic limit changing during Publish cannot give a different value.
                    d = min;
                }
            }
            else if (d > max) {
                if (isBitMask) {
                    throw new ConstraintException(ScpiStatusNumber.DataOutOfRange, DataAccessCustomStrings.ValueGreaterThanMax, d, max);
                } else {
                    sessionId.Publish(
                        new DataElement[] { this, this }, StatusSeverity.Warning, ScpiStatusNumber.DataOutOfRange, DataAccessCustomStrings.ValueClippedToMax, d, MaxValue
                    );
                    d = max;
                }
            }
            return d;
        }

        /// <summary>
        /// Round to the entered precision.
        /// </summary>
        internal double Round(double x) {
            double result = m_roundingAlgorithm.Round(x);
            return result;
        }

        /// <summary>
        /// Runs when either limit changes, so the stored value always stays inside the new range.
        /// The discard session drops the clipping warnings. Note that a reversed range throws from
        /// inside the event.
        /// </summary>
        private void ReConstrain(object sender, EventArgs e) {
            // Downcast and Upcast are both identity casts to double here; they exist for
            // subclasses that store the value differently.
            Value = (double) Upcast(Constrain(Downcast(Value), SessionId.DiscardSessionId));
        }

        /// <summary>
        /// Is this character legal as the first character as an entry mechanism?
        /// </summary>
        /// <param name="ch">The character to check.</param>
        /// <returns><see langword="true"/> if the character is legal as
        /// the first character as an entry mechanism.</returns>
        internal override bool IsValidFirstChar(char ch) {
            // Only characters that can start a number are accepted; letters such as those in INF
            // or NAN are not.
            return char.IsDigit(ch) ||
                ch == '+' ||
                ch == '-' ||
                ch == '.';
        }

        /// <summary>
        /// The current minimum value.
        /// </summary>
        internal double MinValue {
            get { return (double) m_minConstraint; }
        }

        /// <summary>
        /// Fired when the min value changes.
        /// </summary>
        internal event EventHandler MinValueChanged {
            // These accessors forward to the constraint objects, so handlers are stored on the
            // constraints and not on this element.
            add { m_minConstraint.ValueChanged += value; }
            remove { m_minConstraint.ValueChanged -= value; }
        }

        /// <summary>
        /// The current maximum value.
        /// </summary>
        internal double MaxValue {
            get { return (double) m_maxConstraint; }
        }

        /// <summary>
        /// Fired when the max value changes.
        /// </summary>
        internal event EventHandler MaxValueChanged {
            add { m_maxConstraint.ValueChanged += value; }
            remove { m_maxConstraint.ValueChanged -= value; }
        }

        internal override object Downcast(object value) {
            return (double) value;
        }

        internal override object Upcast(object value) {
            return (double) value;
        }

        void ISAExtensions.SetPrecision(Precision precision) {
            m_precision = precision;
            m_roundingAlgorithm = new RoundingAlgorithm(m_precision);
        }

        /// <summary>
        /// Setting the accuracy also replaces the precision, which matches the public constructors
        /// that derive precision from accuracy.
        /// </summary>
        void ISAExtensions.SetAccuracy(Accuracy accuracy) {
            m_accuracy = accuracy;
            m_precision = accuracy;
            m_roundingAlgorithm = new RoundingAlgorithm(m_accuracy);
        }

        private static double CheckConstraint(double value) {
            // Infinities are accepted as "no limit"; the public constructors that have no limits
            // pass them.
            if (double.IsInfinity(value)) {
                return value;
            }
            else if (double.IsNaN(value)) {
                throw Utilities.CreateArgumentOutOfRangeException(
                    "value", value, "Constraints can't be NaN."
                );
            }
            else if (value >= Ieee488.PositiveInfinity) {
                throw Utilities.CreateArgumentOutOfRangeException(
                    "value", value, "Constraints must be less than " + Ieee488.PositiveInfinity
                );
            }
            else if (value <= Ieee488.NegativeInfinity) {
                throw Utilities.CreateArgumentOutOfRangeException(
                    "value", value, "Constraints must be greater than " + Ieee488.NegativeInfinity
                );
            }
            else {
                return value;
            }
        }

        /// <summary>
        /// Codes used by IEEE 488.2 and SCPI for infinity and not-a-number on the wire. Finite
        /// limits must stay strictly inside ±9.9E37.
        /// </summary>
        private static class Ieee488 {
            public const double PositiveInfinity = 9.9E37;
            public const double NegativeInfinity = -9.9E37;
            public const double NaN = 9.91E37;
        }
    }
}
