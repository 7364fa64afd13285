using System;
using Agilent.Cdf.Api.UI;
using BinaryWriter = System.IO.BinaryWriter;
using System.Collections.Generic;
using Agilent.Cdf.Api.UI.Scpi;
using System.Diagnostics.CodeAnalysis;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>This SCPI parameter provides handling for SCPI numeric parameters, which include all SCPI number types (Decimal, nondecimal, NAN, INF, -INF, MAX, MIN, DEF, UP, DOWN).  Default, MAX, and MIN values are defined here as the current value, Upper range, and lower range of the DataElement respectively.</summary>
    public class ScpiNumericParameter : DecimalNumericParameter
    {
        //*************** Commands
        enum CommandParameterValue
        {
            /// <summary> "Not a number". </summary>
            [ScpiName("NAN")]
            NotANumber,

            /// <summary> Plus infinity</summary>
            [ScpiName("INFinity")]
            PositiveInfinity,

            /// <summary> Minus infinity</summary>
            [ScpiName("NINFinity")]
            NegativeInfinity,

            /// <summary> Minimum value.</summary>
            [ScpiName("MINimum")]
            Minimum,

            /// <summary> Maximum value.</summary>
            [ScpiName("MAXimum")]
            Maximum,

            /// <summary> Default (current) value.</summary>
            [ScpiName("DEFault")]
            Default,

            /// <summary> Increments by a step value. </summary>
            [ScpiName("UP")]
            Up,

            /// <summary> Decrements by a step value. </summary>
            [ScpiName("DOWN")]
            Down,
        }

        //*************** Queries
        /// <summary> Selects which value a query returns. </summary>
        [UnitList]
        public enum QueryParameterValue
        {
            /// <summary> Value is minimum .</summary>
            [ScpiName("MINimum")]
            Minimum = 0,

            /// <summary> Default (current) value.</summary>
            [ScpiName("")]
            [GuiName("")]
            Default = 1,

            /// <summary> Value is maximum. </summary>
            [ScpiName("MAXimum")]
            Maximum = 2,
        }

        delegate double QueryCalledHandler(QueryParameterValue queryParameterValue);

        /// <summary>
        /// Separate sub-parameters handle decimal, nondecimal and keyword input; ParseParameter
        /// picks one by the first character.
        /// </summary>
        DecimalNumericParameter m_myDecimalNumeric;
        NondecimalParameter m_myNondecimalNumeric;

        EnumParameter m_myCommandParameter;
        EnumDataElement m_myEnumDataElement;

        DisableGroup m_myCommandDisableGroup;

        /// <summary> Internal constructor. </summary>
        protected internal ScpiNumericParameter(DoubleDataElement dataElement, EnumDataElement unit, bool updateUnit)
            : base(dataElement, unit, updateUnit)
        {
            if (dataElement == null)
                throw new ArgumentNullException("dataElement");

            m_myDecimalNumeric = new DecimalNumericParameter(dataElement, unit, updateUnit);
            // The nondecimal element only holds the parsed number between parse and conversion;
            // its starting value of 0 is never returned.
            m_myNondecimalNumeric = new NondecimalParameter(new NondecimalDataElement(new NondecimalValue(new long[] { 0 })), NondecimalBase.Hexadecimal);

            m_myEnumDataElement = new EnumDataElement(CommandParameterValue.Minimum);
            m_myCommandParameter = new EnumParameter(m_myEnumDataElement);

            // Members added to this group are the keyword values that are currently refused.
            m_myCommandDisableGroup = new DisableGroup("");

            // NAN is refused unless the element allows NaN; INF, NINF and DEF start refused and
            // can be switched on through the properties below.
            if (!dataElement.NanAllowed)
                m_myCommandDisableGroup.Add(m_myEnumDataElement.GetDisableGroupMember(CommandParameterValue.NotANumber));

            m_myCommandDisableGroup.Add(m_myEnumDataElement.GetDisableGroupMember(CommandParameterValue.PositiveInfinity));
            m_myCommandDisableGroup.Add(m_myEnumDataElement.GetDisableGroupMember(CommandParameterValue.NegativeInfinity));
            m_myCommandDisableGroup.Add(m_myEnumDataElement.GetDisableGroupMember(CommandParameterValue.Default));

            // Disabled must be true for added members to take effect, so it is set after every
            // addition.
            m_myCommandDisableGroup.Disabled = true;
        }

        /// <summary> Constructor.  </summary>
        public ScpiNumericParameter(DoubleDataElement dataElement)
            : this(dataElement, null, false)
        { }

        /// <summary>
        /// A keyword with no disable-group member counts as disabled.
        /// </summary>
        private bool IsCommandEnabled(Enum e)
        {
            AsynchronousDisableGroupMember demember = m_myEnumDataElement.GetDisableGroupMember(e);
            if (demember == null) return false;
            return demember.IsEnabled();
        }

        private void EnableCommand(CommandParameterValue val)
        {
            // Removing from the disable group enables the value; the early return keeps a second
            // Remove from running on an already enabled value.
            if (IsCommandEnabled(val)) return;

            AsynchronousDisableGroupMember dembr = m_myEnumDataElement.GetDisableGroupMember(val);
            m_myCommandDisableGroup.Remove(dembr);
        }

        private void DisableCommand(CommandParameterValue val)
        {
            // The early return avoids adding the same member to the disable group twice.
            if (!IsCommandEnabled(val)) return;

            AsynchronousDisableGroupMember dembr = m_myEnumDataElement.GetDisableGroupMember(val);
            m_myCommandDisableGroup.Add(dembr);
            // Set again after each Add so the newly added member is disabled too.
            m_myCommandDisableGroup.Disabled = true;
        }

        internal override void InitializeNode(out ScpiCommand command, out ScpiQuery query)
        {
            command = new ScpiCommand(new ScpiParameter[] { this }, CommandUIAction.Empty);
            query = CreateMinMaxQuery();
        }

        /// <summary> Creates a query with an optional parameter that selects Mix/Max/Default and an additional parameter to return that result. </summary>
        public ScpiQuery CreateMinMaxQuery()
        {
            // The query selector defaults to Default, so a bare query returns the current value.
            EnumDataElement queryEnumDataElement = new EnumDataElement(QueryParameterValue.Default);
            EnumParameter minMaxSelect = new EnumParameter(queryEnumDataElement);
            minMaxSelect.IsOptional = true;

            // QueryCalled is given the selected QueryParameterValue and its double result becomes
            // the response formatted by this parameter.
            QueryUIAction action = new QueryUIAction(new QueryCalledHandler(QueryCalled), DataElement, new DataElement[] { minMaxSelect.DataElement });

            return new ScpiQuery(new ScpiParameter[] { minMaxSelect }, action, new ScpiParameter[] { this });
        }

        /// <summary> Returns the appropriate value depending on the parameter. Overide this to handle query response in other fasion (such as for an enum). </summary>
        internal virtual double QueryCalled(QueryParameterValue queryParameterValue)
        {
            switch (queryParameterValue)
            {
                case QueryParameterValue.Minimum: return DataElement.MinValue;
                case QueryParameterValue.Maximum: return DataElement.MaxValue;
                // Default and any unknown selector both return the current value.
                case QueryParameterValue.Default:
                default:
                    return DataElement.Value;
            }
        }

        /// <summary> Controls visibility of "Infinity" parameter value. </summary>
        public bool PositiveInfinityEnabled
        {
            get { return IsCommandEnabled(CommandParameterValue.PositiveInfinity); }
            set
            {
                if (value)
                    EnableCommand(CommandParameterValue.PositiveInfinity);
                else
                    DisableCommand(CommandParameterValue.PositiveInfinity);
            }
        }

        /// <summary> Controls visibility of "-Infinity" parameter value. </summary>
        public bool NegativeInfinityEnabled
        {
            get { return IsCommandEnabled(CommandParameterValue.NegativeInfinity); }
            set
            {
                if (value)
                    EnableCommand(CommandParameterValue.NegativeInfinity);
                else
                    DisableCommand(CommandParameterValue.NegativeInfinity);
            }
        }

        /// <summary> Controls visibility of "Default" parameter value. </summary>
        public bool DefaultEnabled
        {
            get { return IsCommandEnabled(CommandParameterValue.Default); }
            set
            {
                if (value)
                    EnableCommand(CommandParameterValue.Default);
                else
                    DisableCommand(CommandParameterValue.Default);
            }
        }

        /// <summary> Used to test each parameter type to find the correct parameter type to handle the input. </summary>
        internal override bool IsValidFirstChar(char firstCharacter)
        {
            // Keywords are tested first, then nondecimal, then decimal, the same order
            // ParseParameter uses, so a character that more than one could accept always goes to
            // the keyword parser.
            return m_myCommandParameter.IsValidFirstChar(firstCharacter) || m_myNondecimalNumeric.IsValidFirstChar(firstCharacter) || m_myDecimalNumeric.IsValidFirstChar(firstCharacter);
        }

        /// <summary> Reads the parameter and adds it to the transaction. </summary>
        internal override void ParseParameter(ScpiReader reader, UITransaction transaction)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Sub-parameter values go into a nested transaction; the finally ends it even when
            // parsing throws, and only the final double is added to the outer transaction.
            transaction.BeginNestedTransaction(typeof(ScpiNumericParameter), reader.PooledTransactions);
            double value;
            try
            {
                char c = (char)reader.PeekChar();

                if (m_myCommandParameter != null && m_myCommandParameter.IsValidFirstChar(c))
                {
                    // Read command parameter
                    m_myCommandParameter.ParseParameter(reader, transaction);
                    CommandParameterValue val = (CommandParameterValue)transaction.GetValue(m_myCommandParameter.DataElement);
                    // Constraining the keyword rejects ones that the disable group has switched
                    // off.
                    m_myCommandParameter.DataElement.Constrain(val, SessionId.DiscardSessionId);

                    switch (val)
                    {
                        case CommandParameterValue.NotANumber:
                            value = double.NaN;
                            break;
                        case CommandParameterValue.PositiveInfinity:
                            value = double.PositiveInfinity;
                            break;
                        case CommandParameterValue.NegativeInfinity:
                            value = double.NegativeInfinity;
                            break;
                        case CommandParameterValue.Minimum:
                            value = DataElement.MinValue;
                            break;
                        case CommandParameterValue.Maximum:
                            value = DataElement.MaxValue;
                            break;
                        case CommandParameterValue.Default:
                            value = DataElement.CurrentDefaultValue;
                            break;
                        case CommandParameterValue.Up:
                            // UP and DOWN need a stepping adapter; otherwise they are reported as
                            // an illegal parameter value instead of leaving value unset.
                            if (UIAdapter.SteppingEnabled)
                                value = ((INumericStepProvider)UIAdapter).GetNextValue(DataElement.Value, 1);
                            else
                                throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue, ScpiCustomStrings.UpNotAccepted);
                            break;
                        case CommandParameterValue.Down:
                            if (UIAdapter.SteppingEnabled)
                                value = ((INumericStepProvider)UIAdapter).GetNextValue(DataElement.Value, -1);
                            else
                                throw new InstrumentException(ScpiStatusNumber.IllegalParameterValue, ScpiCustomStrings.DownNotAccepted);
                            break;
                        default:
                            throw new InvalidOperationException("Internal Error, enum out of sync.");
                    }
                }
                else if (m_myNondecimalNumeric.IsValidFirstChar(c))
                {
                    m_myNondecimalNumeric.ParseParameter(reader, transaction);
                    // The nondecimal value passes through long before the double conversion, so
                    // values beyond 2^53 lose precision.
                    value = Convert.ToDouble((long)(NondecimalValue)transaction.GetValue(m_myNondecimalNumeric.DataElement));
                }
                else if (m_myDecimalNumeric.IsValidFirstChar(c))
                {
                    // Read discrete value
                    m_myDecimalNumeric.ParseParameter(reader, transaction);
                    value = Convert.ToDouble(transaction.GetValue(m_myDecimalNumeric.DataElement), Scpi.CultureInfo);
                }
                else if (IsOptional)
                {
                    // Optional and nothing recognisable follows: use the current default without
                    // consuming input.
                    value = DataElement.CurrentDefaultValue;
                }
                else
                {
                    throw new InstrumentException(ScpiStatusNumber.InvalidCharacter);
                }
            }
            finally
            {
                transaction.EndNestedTransaction();
            }

            // The value is added unconstrained; the data element's own handling sees NaN and
            // infinities here.
            transaction.AddValue(DataElement, value);
        }
    }

    /// <summary> If an IUnit is used for the associated decimal parameter, derives from this class automatically. </summary>
    public class QuantityParameter : ScpiNumericParameter
    {
        /// <summary> Use this constructor if there are no dependent units such as UAmps based on Amps) </summary>
        public QuantityParameter(QuantityDataElement dataElement)
            : this(dataElement, null, false)
        { }

        /// <summary> If the DataElement is dependent on changes to the Unit DataElement (like Uamps or kHz) use this version, and set UpdateUnit to true. </summary>
        public QuantityParameter(QuantityDataElement dataElement, EnumDataElement unit, bool updateUnit)
            : base(dataElement, unit, updateUnit)
        { }

        /// <summary> returns the unit data element. Useful for making this set-only quanitity, and grabbing the unit from a different element, or making Amps and UAmps dependent on each other. </summary>
        public Enum Unit
        {
            // Comes from the adapter, which only has a unit when one was passed to the
            // constructor.
            get { return UIAdapter.Unit; }
        }
    }
}
