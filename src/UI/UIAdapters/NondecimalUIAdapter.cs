using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// Parses and formats values in base 2, 8 or 16, where every digit covers a whole number of
	/// bits, so digits map straight onto the bytes of the value's array.
	/// </summary>
	class NondecimalUIAdapter : SimpleUIAdapter
	{
		#region Constructors


		public NondecimalUIAdapter(
			NondecimalDataElement element, NondecimalBase defaultBase,
			IFormatProvider formatProvider)
			: base(element, "G", formatProvider)
		{
			m_base = new BaseInfo(defaultBase);
		}


		#endregion Constructors


		#region Properties


		protected NondecimalDataElement DataElement
		{ get { return (NondecimalDataElement)base.DataElement; } }
		

		#endregion Properties


		#region Methods


		/// <summary>
		/// Consumes digits until the first character that is not a digit of this base. That
		/// character is left unread for the caller.
		/// </summary>
		private static byte[] ReadDigits(CdfReader reader, BaseInfo info)
		{
			ArrayList digits = new ArrayList();
			int c;
			while ((c = reader.PeekChar()) > 0)
			{
				// The index in the digit table is the digit's value, so 'F' gives 15. Upper-casing
				// lets "ff" and "FF" read the same.
				int digit = s_digitTable.IndexOf(char.ToUpper((char)c, CultureInfo.InvariantCulture));
				// A digit valid in a larger base stops the read instead of failing. In octal, '8'
				// ends the number and stays in the reader.
				if (digit < 0 || digit >= info.Base)
					break;
				digits.Add((byte)digit);
				reader.ReadChar();	// we have consumed the digit
			}
			// No digits at all, as in "#H" followed by a space, is a malformed number rather than
			// zero.
			if (digits.Count < 1)
				throw new InstrumentException(ScpiStatusNumber.InvalidCharacterInNumber);
			return digits.ToArray(typeof(byte)) as byte[];
		}


		/// <summary>
		/// Packs digits into the array's bytes with the least significant byte first. The last
		/// digit read is the lowest one, so the loop runs from the end.
		/// </summary>
		private static void ConvertDigits(
			Array array, byte[] digits, BaseInfo info)
		{
			int currByte = 0;
			int currLength = 0;
			int currIndex = 0;
			try
			{
				// Stops before index 0 so the most significant digit is handled apart, after the
				// loop. Its leftover bits are flushed only while they are non-zero.
				for (int i = digits.Length - 1; i > 0; i--)
				{
					// For example, hex digits "1A3" fill byte 0 with 0xA3, then 0x1 goes into byte
					// 1.
					currByte |= digits[i] << currLength;
					currLength += info.BitsPerDigit;
					// A digit can straddle a byte boundary in octal, so only the low 8 bits are
					// written here. The remainder carries into the next byte.
					if (currLength >= 8)
					{
						if ((byte)currByte != 0)
							Buffer.SetByte(array, currIndex, (byte)currByte);
						currIndex++;
						currByte >>= 8;
						currLength -= 8;
					}
				}
				currByte |= digits[0] << currLength;
				// Leading zero bits are never written, so leading zeros in the input do not count
				// as too many digits. Bytes beyond the last written one keep the zero from array
				// creation.
				for (; currByte != 0; currByte >>= 8)
					Buffer.SetByte(array, currIndex++, (byte)currByte);
			}
			catch (ArgumentOutOfRangeException)
			{
				// Writing past the end of the array means the number needs more bytes than the
				// default value has.
				throw new InstrumentException(ScpiStatusNumber.TooManyDigits,
					DataAccessCustomStrings.NondecimalStringTooManyDigits);
			}
		}
		


		/// <summary>
		/// Accepts an optional "#H", "#Q" or "#B" prefix and otherwise reads hex. The result always
		/// has the same element type and length as the factory default.
		/// </summary>
		internal override void ReadValue(CdfReader reader, IDictionary cache)
		{
			string format = "H";	// default is hex
			bool formatChanged = false;

			// look for a format character
			if (reader.PeekChar() == '#')
			{
				reader.ReadChar();	// consume the '#'
				int c = reader.PeekChar();
				// If the input ends right after '#', the format stays "H". The read of the format
				// character below is still made.
				if (c >= 0)
					format = new string((char)c, 1);
				formatChanged = true;
			}

			// get a new base info
			BaseInfo baseInfo = new BaseInfo(format);
			if (formatChanged)
				reader.ReadChar();	// consume the format character

			// read the digits
			byte[] digits = ReadDigits(reader, baseInfo);

			// create an array to hold the result and parse the digits
			NondecimalDataElement dataElement = this.DataElement;
			NondecimalValue defaultValue = dataElement.FactoryDefaultValue;
			// The factory default fixes the width, so values too wide for it are rejected in
			// ConvertDigits.
			Array array = Array.CreateInstance(defaultValue.ElementType, defaultValue.Length);
			ConvertDigits(array, digits, baseInfo);

			// build the NondeicmalValue object and put it in the cache
			NondecimalValue nondecimalValue = new NondecimalValue(array);
			AddToCache(cache, nondecimalValue);
		}


		#region Formatting


		override public void WriteValue(
			BinaryWriter writer, object cachedValue, string formatString)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			string output = Format(
				formatString, cachedValue, FormatProvider);
			writer.Write(output.ToCharArray());
		}


		override public void WriteValue(
			BinaryWriter writer, object cachedValue)
		{
		    WriteValue(writer, cachedValue, this.DefaultFormat);
		}


		/// <summary>
		/// Formats in the adapter's default base, not the one given in the format string, and
		/// always prints the full width with leading zeros.
		/// </summary>
		internal override string Format(string format, object arg, IFormatProvider formatProvider)
		{
			// check for a NondecimalValue
			NondecimalValue nondecimalValue = arg as NondecimalValue;
			if (nondecimalValue != null)
			{
				// determine the number of digits to output
				Array array = nondecimalValue.ToArray();
                // This is a ceiling division. For example, 2 bytes in octal give (16 + 2) / 3 = 6
                // digits.
                int i = 8 * Buffer.ByteLength(array) + m_base.BitsPerDigit - 1;
				int numDigits = i / m_base.BitsPerDigit;
				System.Text.StringBuilder output = new System.Text.StringBuilder(numDigits);

				for (int i2 = numDigits - 1; i2 >= 0; i2--)
				{
					// compute the indices to the next digit
					int bitIndex = i2 * m_base.BitsPerDigit;
					int byteIndex = bitIndex / 8;
					int digit = Buffer.GetByte(array, byteIndex);
					
					// compute the shift index to the next digit
					int shiftIndex = bitIndex % 8;

					// shift out all bits not part of the next digit
					digit >>= shiftIndex;
					shiftIndex = 8 - shiftIndex;

					// if we need more shift back then get the next byte and shift in
					// the bits we need to fill out the digit
					if (shiftIndex < m_base.BitsPerDigit)
					{
						byteIndex++;
                        if (byteIndex < Buffer.ByteLength(array))
                        {
                            int nextByte = Buffer.GetByte(array, byteIndex);
                            digit |= nextByte << shiftIndex;
                        }
					}

					// mask away all irrelevent bits
					digit &= m_base.Mask;

					// output the digit
					output.Append(s_digitTable[digit]);
				}

				return output.ToString();
			}

			// let the base class format other values and throw exceptions for anything else
			return base.Format(format, arg, FormatProvider);
		}


		#endregion Formatting


		#endregion Methods


		#region Support Structs


		/// <summary>
		/// The number of bits per digit, the radix (2 to the power of that) and the mask for one
		/// digit.
		/// </summary>
		private struct BaseInfo
		{
			public int Base;
			public int BitsPerDigit;
			public int Mask;

			public BaseInfo(NondecimalBase nondecimalBase)
			{
				int radix = (int)nondecimalBase;
				// Accepts 1 to 5 bits per digit, radix 2 to 32. The digit table covers only radix
				// 16 and below.
				if (radix < 1 || radix > 5)
				{
					throw Utilities.CreateArgumentOutOfRangeException(
						"nondecimalBase", nondecimalBase,
						"Must be in the range of 1 through 5.");
				}

				BitsPerDigit = (int) nondecimalBase;
				Base = 1 << BitsPerDigit;
				Mask = Base - 1;
			}
			
			public BaseInfo(string format) 
				: this(ParseFormat(format))
			{}

			private static NondecimalBase ParseFormat(string format)
			{
				switch (format)
				{
				case "h":
				case "H":
					return NondecimalBase.Hexadecimal;
				case "q":
				case "Q":
					return NondecimalBase.Octal;
				case "b":
				case "B":
					return NondecimalBase.Binary;
				default:
					throw new InstrumentException(ScpiStatusNumber.InvalidCharacterInNumber,
						DataAccessCustomStrings.NondecimalStringInvalidFormatSpecifier);
				}
			}
		}


		#endregion Support Structs


		#region Public Properties


		/// <summary>
		/// Returns the radix, not the enum value of the base.
		/// </summary>
		public int DefaultBase
		{
			get
			{
				return m_base.Base;
			}
		}
		

		#endregion Public Properties


		private const string s_digitTable = "0123456789ABCDEF";
		private BaseInfo m_base;
	}
}
