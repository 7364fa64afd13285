using System;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// SCPI nondecimal numeric parameter: #H, #Q or #B followed by digits of that base.
    /// </summary>
    public class NondecimalParameter : ScpiParameter
    {
        private NondecimalUIAdapter m_adapter;

        /// <summary>
        /// Creates the parameter; <paramref name="defaultBase"/> is the base of its responses.
        /// </summary>
        public NondecimalParameter(NondecimalDataElement dataElement, NondecimalBase defaultBase)
            : base(dataElement)
        {
            m_adapter = new NondecimalUIAdapter(dataElement, defaultBase, Scpi.CultureInfo);
        }

        /// <summary>
        /// Downcasts and returns the data element.
        /// </summary>
        public new NondecimalDataElement DataElement
        {
            get { return (NondecimalDataElement)base.DataElement; }
        }

        /// <summary>
        /// Nondecimal numeric program data always starts with '#'.
        /// </summary>
        internal override bool IsValidFirstChar(char firstCharacter)
        {
            return firstCharacter == '#';
        }

        internal override void ParseParameter(ScpiReader reader, UITransaction transaction)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (IsOptional && !IsValidFirstChar((char)reader.PeekChar()))
                transaction.AddValue(DataElement, DataElement.CurrentDefaultValue);
            else
                m_adapter.ReadValue(reader, transaction);
        }

        internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            m_adapter.WriteValue(writer, transaction);
        }
    }
}
