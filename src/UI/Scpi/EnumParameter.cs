using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;


using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// Defines the functions to read and write a parameter consisting of a list of named values
    /// that are based on a CLR Enum type.
    /// </summary>
    public class EnumParameter : ScpiParameter
    {

        private EnumUIAdapter m_adapter;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumParameter"/> class.
        /// </summary>
        /// <param name="dataElement">The data element that stores the values of this parameter.</param>
        public EnumParameter(EnumDataElement dataElement)
            : base(dataElement)
        {
            // The adapter is built once here and reused for every parse and response, so all
            // values of this parameter share its format and culture.
            m_adapter = new EnumUIAdapter(dataElement, "S", Scpi.CultureInfo);
        }

        /// <summary>
        /// Gets the reference to the interface to the element that stores the data for this parameter.
        /// </summary>
        public new EnumDataElement DataElement
        {
            get
            {
                // The cast holds because the constructor only accepts an EnumDataElement.
                return (EnumDataElement)base.DataElement;
            }
        }

        /// <summary>
        /// Gets the syntax of the enumeration value, which is the mnemonic as defined by the COMMAND and COMMAND_LIST
        /// classes.
        /// </summary>
        /// <param name="enumValue">The enumeration value whose mnemonic is to be returned.</param>
        /// <returns>The SCPI mnemonic for this enumeration value.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string SyntaxDescription(Enum enumValue)
        {
            Type enumType = enumValue.GetType();
            // Only public static fields are the named members of an enum, so this walks exactly
            // the declared values.
            FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            FieldInfo value = null;
            for (int counter = 0; counter < fields.Length; counter++)
            {
                Enum fieldValue = (Enum)fields[counter].GetValue(null);
                // The first field whose value matches wins, so when two names share a value the
                // one declared first supplies the mnemonic.
                if (fieldValue.Equals(enumValue))
                {
                    value = fields[counter];
                    break;
                }
            }
            if (value != null)
            {
                return EnumUIAdapter.SyntaxDescription(value);
            }
            // A value with no matching named field, such as a combination of flags or an
            // undeclared number, yields an empty mnemonic rather than an exception.
            return "";
        }

        internal override bool IsValidFirstChar(char firstCharacter)
        {
            return m_adapter.IsValidFirstChar(firstCharacter);
        }


        /// <summary>
        /// Called when the mnemonic value for the parameter could not be converted to a value.  This 
        /// allows derived classes to customize or assign the actual error_number returned to the
        /// user.
        /// </summary>
        /// <param name="oldErrorNumber">The old error number to update.</param>
        /// <returns>The updated error number.</returns>
        protected virtual int UpdateErrorNumber(int oldErrorNumber)
        {
            return oldErrorNumber;
        }


        /// <summary>
        /// Parses a parameter using the indicated <see cref="ScpiReader" />.
        /// </summary>
        /// <param name="reader">The <see cref="ScpiReader" /> to read the parameter from.</param>
        /// <param name="transaction">The value list to add parsed values to.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="reader"/> is null.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="transaction"/> is null.</exception>
        internal override void ParseParameter(ScpiReader reader, UITransaction transaction)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            // The default is taken only when the parameter is optional and the next character
            // cannot start one of its mnemonics; a required parameter always goes on to the
            // adapter, which then reports what it finds.
            if (this.IsOptional && !this.IsValidFirstChar((char)reader.PeekChar()))
            {
                // if I'm optional and I'm not present then use the default
                transaction.AddValue(this.DataElement, this.DataElement.CurrentDefaultValue);
                return;
            }


            // The adapter, not this class, adds the parsed value to the transaction.
            m_adapter.ReadValue(reader, transaction);

        }

        internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
        {
            m_adapter.WriteValue(writer, transaction);
        }
    }
}
