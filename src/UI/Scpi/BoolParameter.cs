using System;
using System.Globalization;
using Agilent.Cdf.Api.UI.UIAdapters;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>
	/// This class provides a UI for the BooleanDataElement.
	/// </summary>
	public class BoolParameter : ScpiParameter
	{
		private EnumUIAdapter m_adapter;
		private DecimalNumericParameter m_decimalNumeric;

		/// <summary>
		/// Creates a UI to go with a Boolean Element(ie, a possible low/high value pair).
		/// </summary>
		/// <param name="dataElement">A low/high value pair.</param>
		public BoolParameter(BooleanDataElement dataElement) : base(dataElement)
		{
			// Numeric input is parsed into this private element with a fixed accuracy of 2, and
			// then mapped to a boolean.
			DoubleDataElement decimalNumericData = new DoubleDataElement(0, new FixedAccuracy(2));
			m_decimalNumeric = new DecimalNumericParameter(decimalNumericData);
			// Reads ON/OFF style words into the boolean element itself.
			m_adapter = new EnumUIAdapter(dataElement, "S", Scpi.CultureInfo);
		}

		public BooleanDataElement DataElement
		{
			get { return (BooleanDataElement) base.DataElement; }
		}

		/// <summary>
		/// SCPI 4.3.3.3 says "Any number 1 or greater and any number -1 or lower is 'True'" 
		///  else if the number ==0 is False.
		/// Notice this is not the same as .Net where "Any number not 0 is 'True'".
		///  Since floating point is unpredictable, we add some fudging. -1 > SCPI False < 1 
		/// </summary>
		/// <param name="val">Floating point number</param>
		/// <returns>True for values &lt;= -0.5 or &gt;= 0.5</returns>
		private static bool DoubleToScpiBoolean(double val)
		{
			// Example: 0.4 gives false, 0.5 gives true, and -0.7 gives true.
			return (val <= -.5) || (val >= .5);
		}

		internal override bool IsValidFirstChar(char firstCharacter)
		{
			return (m_adapter.IsValidFirstChar(firstCharacter) || m_decimalNumeric.IsValidFirstChar(firstCharacter));
		}

		internal override void ParseParameter(ScpiReader reader, UITransaction transaction)
		{
			if (transaction == null)
			{
				throw new System.ArgumentNullException("transaction");
			}
			if (reader == null)
			{
				throw new System.ArgumentNullException("reader");
			}
			bool result = false;
			// Numeric parsing writes into the nested transaction; ending it in finally keeps a
			// failed parse from leaving that scope open.
			transaction.BeginNestedTransaction(typeof(BoolParameter), reader.PooledTransactions);
			try
			{
				char cmdChar = (char) reader.PeekChar();
				// A numeric first character is tried before a word, so input that could be either
				// is parsed as a number.
				if (m_decimalNumeric.IsValidFirstChar(cmdChar))
				{
					m_decimalNumeric.ParseParameter(reader, transaction);
					result = DoubleToScpiBoolean((double) transaction.GetValue(m_decimalNumeric.DataElement));
				}
				else if (m_adapter.IsValidFirstChar(cmdChar))
				{
					m_adapter.ReadValue(reader,	transaction);
					result = (bool) transaction.GetValue(DataElement);
				}
				else if (IsOptional)
				{
					// Without a recognisable first character, an optional parameter takes the
					// element's current default instead of failing.
					result = DataElement.CurrentDefaultValue;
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
			// Added after the nested scope ends, so the final value lands in the outer
			// transaction.
			transaction.AddValue(DataElement, result);
		}

		internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
		{
			if (transaction == null)
			{
				throw new System.ArgumentNullException("transaction");
			}
			// Booleans are always answered as the numbers 1 or 0, never as words.
			DecimalNumericParameter decNumeric = new DecimalNumericParameter(new IntDataElement(0));
			bool val = (bool) transaction.GetValue(DataElement);
			if (val)
			{
				transaction.AddValue(decNumeric.DataElement, 1);
			}
			else
			{
				transaction.AddValue(decNumeric.DataElement, 0);
			}
			decNumeric.FormatResponse(writer, transaction);
		}
	}
}
