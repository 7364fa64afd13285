using System.Diagnostics.CodeAnalysis;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using System;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary> SCPI numeric parameter (includes decimal numbers but not special cases like NAN, IEEE488 reals, or times).  See parameter types in IEEE488.2 for full definition of various formats. </summary>
    public class DecimalNumericParameter : ScpiParameter
    {
        private NumericUIAdapter m_adapter;

        /// <summary> Base constructor. </summary>
        private DecimalNumericParameter(DoubleDataElement dataElement, string format, EnumDataElement unit, bool updateUnit)
            : base(dataElement)
        {
            // The cast yields null for a plain DoubleDataElement, so qde is only usable when a
            // unit is given.
            QuantityDataElement qde = dataElement as QuantityDataElement;

            // A unit needs a QuantityDataElement; checking here keeps a null qde from reaching the
            // unit-aware adapter.
            if (unit != null && qde == null)
                throw new ArgumentException("unit cannot be set if dataElement is not a QuantityDataElement", "unit");

            // With a unit the format string is ignored and the adapter follows the unit element;
            // without one the format string drives output.
            if (unit != null)
                m_adapter = new NumericUIAdapter(qde, unit, updateUnit, null, Scpi.CultureInfo);
            else
                m_adapter = new NumericUIAdapter(dataElement, format, Scpi.CultureInfo);
        }

        /// <summary> Quantity specific constructor. </summary>
        protected internal DecimalNumericParameter(DoubleDataElement dataElement, EnumDataElement unit, bool updateUnit)
            : this(dataElement, null, unit, updateUnit)
        { }

        /// <summary> Quantity specific constructor. </summary>
        internal DecimalNumericParameter(DoubleDataElement dataElement, string format)
            : this(dataElement, format, null, false)
        { }

        /// <summary> Basic constructor. </summary>
        public DecimalNumericParameter(DoubleDataElement dataElement)
            : this(dataElement, "G")
        { }

        /// <summary> Useful only if this parameter was created with a DataElement that supports stepping (INumericStepProvider). All instances of this are notified together. (Such as the sweep points parameter). </summary>
        internal bool EnableNumericOnlyParsing
        {
            get { return m_adapter.ShortCutParsing; }
            set { m_adapter.ShortCutParsing = value; }
        }

        /// <summary> Downcasts and returns the data element. </summary>
        public DoubleDataElement DataElement
        {
            get { return (DoubleDataElement)base.DataElement; }
        }

        /// <summary> Not used unless derived type is used as one of the standard quantity parameters.  (In which case, it will be used by LCD diskdrive). </summary>
        internal NumericUIAdapter UIAdapter
        {
            get
            { return m_adapter; }
        }

        /// <summary> Tests whether the first character of the parameter indicates it will be parsed using this parameter. </summary>
        internal override bool IsValidFirstChar(char firstCharacter)
        {
            return m_adapter.IsValidFirstChar(firstCharacter);
        }

        /// <summary> Reads the parameter and adds it to the transaction. </summary>
        internal override void ParseParameter(ScpiReader reader, UITransaction transaction)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // An optional parameter whose next character cannot start a number takes the element's
            // current default, downcast to the element's own type, instead of consuming input.
            if (IsOptional && !IsValidFirstChar((char)reader.PeekChar()))
                transaction.AddValue(DataElement, ((IArgument)DataElement).Downcast(DataElement.CurrentDefaultValue));

            else
                m_adapter.ReadValue(reader, transaction);
        }

        /// <summary> Reads the parameter from the transaction and formats it for a query response.  It will also constrain it. </summary>
        internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // The stored value is converted to double, downcast and written back, so the response
            // shows the value in the element's own type rather than the raw parsed object.
            object valueObj = transaction.GetValue(DataElement);
            double value = Convert.ToDouble(valueObj, Scpi.CultureInfo);
            object downCast = ((IArgument)DataElement).Downcast(value);
            transaction.SetValue(DataElement, downCast);

            m_adapter.WriteValue(writer, transaction);
        }
    }
}
