/*
 * Parses and formats SCPI list parameters whose value is a ListValue held in a ListDataElement.
 * Input is either a comma-separated ASCII list, where each element is parsed by InputParameter and
 * converted to ElementType, or a 488.2 binary block that starts with '#'. A block is either
 * definite length ("#<n><n digits of byte count><bytes>") or indefinite ("#0<bytes>\n"). Output is
 * written the same two ways: the ASCII list formats each element through OutputParameter, and the
 * block path writes a header followed by raw bytes in the byte order DoLittleEndian asks for.
 * Every parse and format call reuses the single m_buffer, so BufferSize and ChunkSize bound each
 * read and write. Optional parsing callbacks receive StartingParsing, then chunks, then
 * FinishedParsing or ParsingFailed; formatting asks PreFormattingCallback for a total and then
 * pulls chunks from FormattingCallback.
 */
using System;
using System.Globalization;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>
	/// List parameter that picks block, ASCII-list or default parsing from the first character, and
	/// picks ASCII-list or block output from OutputFormat; the element type decides whether block
	/// input and output are allowed at all.
	/// </summary>
	public class ListParameter : ScpiParameter
	{
		/// <summary>
		/// Only the two-argument constructor turns this on; the one-argument constructor leaves
		/// ASCII list input off.
		/// </summary>
		bool m_enableListInput;
		bool m_emptyListResponseEnabled;
		/// <summary>
		/// Both the input and output parameters start as the same object in the two-argument
		/// constructor and stay null in the one-argument one.
		/// </summary>
		ScpiParameter m_inputParameter;
		ScpiParameter m_outputParameter;
		Encoding m_encoding = Encoding.ASCII;
		/// <summary>
		/// Shared scratch space for every block read and write; BufferSize and ChunkSize replace
		/// it, and the default is 50000 bytes.
		/// </summary>
		byte[] m_buffer = new byte[50000];
		/// <summary>
		/// Wire type of block elements; it may differ from ElementType, and CopyBytesToElements and
		/// FormatResponse convert between the two with Convert.ChangeType.
		/// </summary>
		Type m_blockElementType;
		/// <summary>
		/// Compared with BitConverter.IsLittleEndian; bytes are swapped only when the two differ.
		/// </summary>
		bool m_littleEndian = true;
		/// <summary>
		/// Values of these elements are looked up in the transaction snapshot and passed to the
		/// callbacks after the fixed leading arguments.
		/// </summary>
		DataElement[] m_callbackDataElements;
		/// <summary>
		/// Formats as NONE through s_noneParameter when an empty enum list is sent as a response.
		/// </summary>
		enum NoneEnum
		{
			[ScpiName("NONE")]
			None
		}

		/// <summary>
		/// When true, the tag object is appended as the last callback argument and read back after
		/// each call.
		/// </summary>
		bool m_passTagParameter;

		bool m_enableBlockInput = true;
		/// <summary>
		/// Elements per callback chunk; the CSV path fires a chunk callback whenever the element
		/// count reaches a multiple of this value.
		/// </summary>
		int m_callbackChunkSize;
		Delegate m_parsingCallback;
		Delegate m_formattingCallback;
		Delegate m_preFormattingCallback;
		/// <summary>
		/// Defaults to binary block; the two-argument constructor switches it to AsciiList.
		/// </summary>
		ListResponseFormat m_outputFormat = ListResponseFormat.DefiniteBlock;

		//The data elements whose values are passed to the parsing and formatting callbacks.
		protected DataElement[] CallbackDataElements
		{
			get { return m_callbackDataElements; }
			set { m_callbackDataElements = value; }
		}

		//can accept null for the inputParameter, when the constraints data element is already set
		public ListParameter(ListDataElement dataElement, ScpiParameter inputParameter)
			: base(dataElement)
		{
			if (dataElement == null)
			{
				throw new ArgumentNullException("dataElement");
			}
			// Input and output share one parameter object until a caller assigns them separately.
			m_inputParameter = m_outputParameter = inputParameter;
			m_enableListInput = true;
			m_outputFormat = ListResponseFormat.AsciiList;
			// Block wire type starts equal to the list's own element type, so no conversion
			// happens unless BlockElementType is changed.
			m_blockElementType = dataElement.Value.ElementType;
			// For backward compatibility, set constraints to those of the input
			// parameter if they are not both set yet.
			if (dataElement.ConstraintsDataElement == null)
			{
				// inputParameter may be null only when the list element already carries its own
				// constraints.
				if (inputParameter == null)
				{
					throw new ArgumentNullException("inputParameter");
				}
				dataElement.ConstraintsDataElement = inputParameter.DataElement;
			}
			// If this is an enum, disable block transfers
			if (dataElement.Value.ElementType.IsEnum || dataElement.Value.ElementType == typeof(string))
			{
				// Enum and string elements have no fixed binary size, so blocks are off and
				// callback chunks default to 1000 elements.
				m_enableBlockInput = false;
				m_callbackChunkSize = 1000;
			}
			// Get ready for the callbacks.
			else if (dataElement.Value.ElementType != typeof(char))
			{
				// Chunk holds as many elements as fit in the buffer: 50000 bytes / 8 gives 6250
				// doubles.
				m_callbackChunkSize = BufferSize / ElementSize;
			}
			else
			{
				m_callbackChunkSize = 1000;
			}

		}


		//Use this constructor when the list has a standard Response.
		//It formats to definite length block or ascii list
		public ListParameter(ListDataElement dataElement)
			: base(dataElement)
		{
			if (dataElement == null)
			{
				throw new ArgumentNullException("dataElement");
			}
			// ASCII list input stays off and InputParameter stays null, so this parameter accepts
			// only '#' blocks or an optional default.
			m_blockElementType = dataElement.ElementType;
		}

		//A convenient property to get to the ListValue object inside the DataElement.
		private ListValue MyValue
		{
			get
			{
				return DataElement.Value;
			}
		}

		//A convenient property to get to the type of each element in the array.
		private Type ElementType
		{
			get { return DataElement.ElementType; }
		}

		//A convenient property to get to the sizeof each element in the array.
		private int ElementSize
		{
			// Byte size of one element as ListValue.GetSizeOfType reports it; block lengths and
			// chunk sizes are computed from it.
			get { return ListValue.GetSizeOfType(ElementType); }
		}

		//Get at the ListDataElement for this parameter
		public new ListDataElement DataElement
		{
			get
			{
				// base.DataElement is the ListDataElement given to the constructor, so the cast
				// holds.
				return (ListDataElement) base.DataElement;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to convert data from big endian (network order) to little endian (native to Windows and Intel CPUs)
		/// when formatting a response.
		/// </summary>
		public bool DoLittleEndian
		{
			get { return m_littleEndian; }
			set { m_littleEndian = value; }
		}

		//The number of bytes of buffer space to read or write at any one time with BinaryReader and BinaryWriter. 
		public int BufferSize
		{
			get
			{
				return m_buffer.Length;
			}
			set
			{
				// Replaces the buffer and drops its contents; a chunk size computed earlier in the
				// constructor is not recalculated.
				m_buffer = new byte[value];
			}
		}

		//The number of elements in this list
		public int ListLength
		{
			get
			{
				// A list with no value yet counts as zero elements rather than throwing.
				if (MyValue == null)
				{
					return 0;
				}
				return MyValue.Length;
			}
		}

		//Gets or sets the encoding used to convert to chars from bytes.
		//Default is Encoding.ASCII
		public Encoding CharEncoding
		{
			get { return m_encoding; }
			set { m_encoding = value; }
		}

		//Get or set whether a list in ascii format like 22.1, 33.5, 666.17 can be accepted by this list parameter
		public bool EnableAsciiListInput
		{
			get { return m_enableListInput; }
			set { m_enableListInput = value; }
		}

		//Get or set whether a block can can be accepted by this list parameter.  Block format is 
		//#<num_digits><num_digits_convert_to_num_bytes><num_bytes><bytes>
		//Default is true.
		public bool EnableBlockInput
		{
			get { return m_enableBlockInput; }
			set
			{
				// Blocks need a fixed element size, so enabling them for enum or string throws,
				// while disabling is always allowed.
				if (ElementType.IsEnum || ElementType == typeof(string))
				{
					if (value)
					{
						throw new ArgumentException("Cannot enable block transfer for enum or string element types.");
					}
				}
				m_enableBlockInput = value;
			}
		}

		//The Parameter object that will be the input parameter of this parameter.
		public ScpiParameter InputParameter
		{
			get
			{
				return m_inputParameter;
			}
			set
			{
				m_inputParameter = value;
			}
		}

		//The Parameter object that will be the output parameter of this parameter.
		public ScpiParameter OutputParameter
		{
			get
			{
				return m_outputParameter;
			}
			set
			{
				m_outputParameter = value;
			}
		}

		//This specifies whether a list formats to an ascii list or a binary block.
		public ListResponseFormat OutputFormat
		{
			get { return m_outputFormat; }
			set
			{
				// Only the DefiniteBlock format is rejected for enum or string; AsciiList is
				// always accepted.
				if (ElementType.IsEnum || ElementType == typeof(string))
				{
					if (value == ListResponseFormat.DefiniteBlock)
					{
						throw new ArgumentException("Cannot enable block transfer for enum or string element types.");
					}
				}
				m_outputFormat = value;
			}
		}

		//Gets a value indicating whether empty array response is enabled. 
		public bool EmptyListResponseEnabled
		{
			get { return m_emptyListResponseEnabled; }
			set
			{
				// Only a true value is accepted, and only for enum, double or float elements; any
				// other assignment, including false, throws.
				if (ElementType.IsEnum || ElementType == typeof(double) || ElementType == typeof(float))
				{
					if (value)
					{
						m_emptyListResponseEnabled = value;
						return;
					}
				}
				throw new ArgumentException("Can only enable empty list response for element types double, float, enum.");
			}
		}

		/// <summary>
		/// Element type used on the wire for blocks; it must be a value type, and neither it nor
		/// ElementType may be char.
		/// </summary>
		public Type BlockElementType
		{
			get { return m_blockElementType; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// Reference types have no fixed byte layout for Buffer.BlockCopy, so they are
				// refused here.
				if (!value.IsValueType)
				{
					throw new ArgumentException("Must be a value type", "value");
				}
				// Char blocks are decoded through CharEncoding in ParseCharBlock, which assumes
				// the wire and list types are the same.
				if (value.Equals(typeof(char)) || ElementType.Equals(typeof(char)))
				{
					throw new ArgumentException("ElementType and BlockElementType cannot be different when 1 of them is of type Char");
				}
				m_blockElementType = value;
			}
		}

		/// <summary>
		/// Bytes per element on the wire; every block length must be a whole multiple of this.
		/// </summary>
		private int BlockElementSize
		{
			get { return ListValue.GetSizeOfType(BlockElementType); }
		}

		/// <summary>
		/// Turns one boxed value into its bytes in machine order; the caller reverses them if
		/// needed, and any type not listed here, such as char or an enum, throws
		/// InvalidCastException.
		/// </summary>
		private static byte[] GetBytes(object obj)
		{
			if (obj is Byte)
			{
				return new byte[] { (byte)obj };
			}
			if (obj is Boolean)
			{
				return BitConverter.GetBytes((bool)obj);
			}
			if (obj is double)
			{
				return BitConverter.GetBytes((double)obj);
			}
			if (obj is Int16)
			{
				return BitConverter.GetBytes((Int16)obj);
			}
			if (obj is Int32)
			{
				return BitConverter.GetBytes((Int32)obj);
			}
			if (obj is Int64)
			{
				return BitConverter.GetBytes((Int64)obj);
			}
			if (obj is float)
			{
				return BitConverter.GetBytes((float)obj);
			}
			if (obj is UInt16)
			{
				return BitConverter.GetBytes((UInt16)obj);
			}
			if (obj is UInt32)
			{
				return BitConverter.GetBytes((UInt32)obj);
			}
			if (obj is UInt64)
			{
				return BitConverter.GetBytes((UInt64)obj);
			}
			if (obj is sbyte)
			{
				return new byte[] { (byte)(sbyte)obj };
			}
			throw new InvalidCastException("Element type of string or enum for List Parameter is not valid for block data.  Blocks must be disabled.");
		}

		/// <summary>
		/// Copies raw bytes straight into a new typed array; the element count is length divided by
		/// the type size, so 8 bytes of Int32 give 2 elements.
		/// </summary>
		private static Array ConvertBytesToElements(byte[] bytes, int length, Type elementType)
		{
			if (elementType == typeof(string) || elementType.IsEnum || elementType == typeof(char))
			{
				throw new InvalidCastException("Element type of string or enum for List Parameter is not valid for block data.  Blocks must be disabled.");
			}
			int count = length / ListValue.GetSizeOfType(elementType);
			Array ret = Array.CreateInstance(elementType, count);
			Buffer.BlockCopy(bytes, 0, ret, 0, length);
			return ret;
		}


		/// <summary>
		/// Parses a char block; the caller has consumed '#' but left the length digit unread, and
		/// the bytes are decoded with CharEncoding rather than copied.
		/// </summary>
		private void ParseCharBlock(ScpiReader reader, UITransaction transaction)
		{
			int firstDigit;
			firstDigit = reader.ReadChar();
			// "#0" starts an indefinite block that ends with a newline at the end of the stream.
			if (firstDigit == '0')
			{
				ArrayList list = new ArrayList();
				int read = 0;
				byte lastByte = 0;
				int buffSize = m_buffer.Length;
				int idx = 0;
				bool endReached = false;
				do
				{
					// keep reading indefinite block until stream is exhausted.
					read = reader.Read(m_buffer, idx, buffSize - idx);
					// idx is the count of leftover bytes carried over from the last pass, which
					// the new read is appended after.
					int bytesRead = idx + read;
					if (read > 0)
					{
						lastByte = m_buffer[bytesRead - 1];
					}
					// A read of zero or one byte is allowed only when it completes the block with
					// the newline.
					if (read == 0 || read == 1)
					{
						if (lastByte == '\n')
						{
							endReached = true;
							break;  // This could be the case where we fall exactly on the end. Not a problem.
						}
						throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.BlockEndWithoutNewline);
					}
					// A short read, or a stream that has nothing more, marks the final chunk,
					// which must end in '\n'; the newline is then dropped from the data.
					if (bytesRead < buffSize || reader.PeekChar() == -1)
					{
						// If this is the last read and the last byte is not a newline, that is an error per SCPI.  Hmm.
						if (lastByte != '\n')
						{
							throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.BlockEndWithoutNewline);
						}
						bytesRead--;	// Don't include this terminating newline char
					}
					// Convert the encoded bytes to chars.
					char[] chars = CharEncoding.GetChars(m_buffer, 0, bytesRead);
					list.AddRange(chars);
					// Figure out how many bytes of the current read were used to produce chars. These are, by definition, complete characters in the current encoding.
					// Shuffle any leftover bytes to the beginning of the buffer before reading more bytes for the next iteration.
					int byteCount = CharEncoding.GetByteCount(chars);
					int j = 0;
					for (int i = byteCount; i < bytesRead; i++)
					{
						m_buffer[j] = m_buffer[i];
						j++;
					}
					idx = j;		// Set idx to the spot in the buffer where the next read should begin
				} while (reader.PeekChar() != -1);
				// Bytes still left over after the last pass could not form a whole character, so
				// the block length is invalid.
				if (!endReached && idx != 0)
				{
					// We should have processed everything in the buffer, or something is messed up, like an odd number of bytes in a unicode block.
					throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.IndefiniteBlockInvalidLength);
				}
				ListValue val2 = new ListValue(list.ToArray(ElementType));
				transaction.AddValue(this.DataElement, val2);
			}
			else
			{
				int numDigits;
				// For a definite block the first digit says how many length digits follow, so
				// "#210" is followed by 10 bytes.
				numDigits = int.Parse(((char)firstDigit).ToString(), CultureInfo.InvariantCulture);
				int numBytes = 0;
				for (int j = 0; j < numDigits; j++)
				{
					int nextDigit = reader.PeekChar();
					// using int here as a convenience.  16 digit (10 petabyte would need 55 bits) could never actually happen.
					if (!char.IsDigit((char)nextDigit))
					{
						throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.BlockExpectedDigit);
					}
					reader.ReadChar();
					// Length digits are accumulated in decimal: "2" then "5" gives 10*2 + 5 = 25
					// bytes.
					numBytes = (10 * numBytes) + int.Parse(((char)nextDigit).ToString(), CultureInfo.InvariantCulture);
				}
				//Here we know we will read a known number of bytes.
				//Many encodings have a 1:1 relationship between byte and char.  When we can determin that, go ahead and read the correct number of bytes from the stream
				bool bytesToCharAre1to1 = (CharEncoding == Encoding.ASCII) || (CharEncoding == Encoding.BigEndianUnicode) || (CharEncoding == Encoding.Unicode) || (CharEncoding == Encoding.UTF7);
				ArrayList list = new ArrayList();
				char[] chars = new char[0]; //tricky. Don't let the name of "chars" confuse you.  The returned value from CharEncoding.GetChars is also called "chars", but in
				//this case I'm not trying to set the array by the return of a GetChars call, necessarily.
				int charIdx = 0;    
				int numCharsExpected = 0;
				if (bytesToCharAre1to1)
				{
					// Bytes per char is taken from encoding one letter, so 20 bytes in Unicode
					// give 10 expected chars.
					int bytesPerChar = CharEncoding.GetByteCount(new char[] { 'a' }); //1 for ascii, 2 for unicode
					numCharsExpected = numBytes / bytesPerChar;
					// Starts no larger than the buffer length and grows as chunks arrive.
					chars = new char[Math.Min(numCharsExpected, m_buffer.Length)];
				}
				int buffSize = m_buffer.Length;
				int bytesRead = 0;
				int charsRead = 0;
				int idx = 0;
				int read = 0;
				// A zero-length block such as "#10" skips reading and yields an empty list.
				if (numBytes != 0)
				{
					do
					{
						// Never reads past the byte count in the header, so data after the block
						// stays in the reader.
						read = reader.Read(m_buffer, idx, Math.Min(buffSize - idx, numBytes - charsRead));
						int bytes = idx + read;
						char[] chars2 = CharEncoding.GetChars(m_buffer, 0, bytes);
						if (bytesToCharAre1to1)
						{
							if (charIdx + chars2.Length > chars.Length)
							{
								// Grows to the larger of the needed size and double the current
								// size, capped at the expected char count.
								Array.Resize(ref chars, Math.Min(numCharsExpected, Math.Max(charIdx + chars2.Length, 2 * chars.Length)));
							}
							Array.Copy(chars2, 0, chars, charIdx, chars2.Length);
						}
						else
						{
							list.AddRange(chars2);
						}
						int byteCount = CharEncoding.GetByteCount(chars2);
						int j = 0;
						for (int i = byteCount; i < bytes; i++)
						{
							m_buffer[j] = m_buffer[i];
							j++;
						}
						idx = j;
						// charsRead counts bytes taken from the stream and is compared with the
						// header's byte count.
						charsRead += read;
						charIdx += chars2.Length;
					} while (charsRead < numBytes && read != 0);
				}
				// The stream ended before the header's byte count arrived.
				if (charsRead != numBytes)
				{
					// We have received an EOI or EOS before the number of bytes specified in block header has been read.
					// Send Block Length Error
					throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.DefiniteBlockReceivedEndBeforeSpecifiedLength);
				}
				// Leftover bytes of a partial character are an error only once the stream has
				// nothing more.
				if (reader.PeekChar() == -1)
				{
					// If the last bytes of the block do not represent a complete char, that is an error
					if (idx != 0)
					{
						throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.DefiniteBlockInvalidLength);
					}
				}
				ListValue parsedList;
				if (bytesToCharAre1to1)
				{
					if (chars.Length != numCharsExpected)
					{
						// Trims the array to the exact char count computed from the header.
						Array.Resize(ref chars, numCharsExpected);
					}
					parsedList = new ListValue((Array)chars);
				}
				else
				{
					parsedList = new ListValue(list.ToArray(ElementType));
				}
				transaction.AddValue(DataElement, parsedList);
			}

		}

		//We allow definite and indefinite length block input for non-string and non-enum array types.
		//Block data is stored in an array that is rounded to the min number of whole bytes that will hold
		//the number of bits the user request
		internal virtual void ParseBlock(ScpiReader reader, UITransaction transaction, ref object tag)
		{
			// Common element types call the generic parser directly; any other type is handled
			// through reflection with MakeGenericMethod on the non-public ParseBlock1.
			if (ElementType == typeof(byte))
			{
				ParseBlock1<byte>(reader, transaction, ref tag);
			}
			else if (ElementType == typeof(short))
			{
				ParseBlock1<Int16>(reader, transaction, ref tag);
			}
			else if (ElementType == typeof(int))
			{
				ParseBlock1<Int32>(reader, transaction, ref tag);
			}
			else if (ElementType == typeof(long))
			{
				ParseBlock1<Int64>(reader, transaction, ref tag);
			}
			else if (ElementType == typeof(double))
			{
				ParseBlock1<double>(reader, transaction, ref tag);
			}
			else
			{
				Type thisType = this.GetType();
				MethodInfo method = thisType.GetMethod("ParseBlock1", BindingFlags.Instance | BindingFlags.NonPublic);
				MethodInfo generic = method.MakeGenericMethod(new Type[] { ElementType });
				generic.Invoke(this, new object[] { reader, transaction, tag });
			}
		}

		///<summary>
		///This one method initially was getting fully duplicated (no overload) 8 times for each supported data type so that we could have a strongly typed
		///array on the stack.  Other Whidbey features like constraints on type could also help avoid duplication like this too.
		///</summary>
		internal virtual void ParseBlock1<T>(ScpiReader reader, UITransaction transaction, ref object tag)
		{
			#region 488.2 Signals
			//Try to read the '#' indicating a definite or indefinite length block.
			int c = reader.PeekChar();
			if (c != '#')           //This is a 488.2 signal like control-c or GET.  They should never arrive as part of a binary block
			{
				throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.BlockExpectedPoundSign, c);
			}
			reader.Read();
			#endregion

			#region Check for zero length followed by valid digit
			//Next we expect 
			//      '<0 digit>' 
			//      or 
			//      '<1..9 digits>' followed by 
			//              1 or more digits.   
			c = reader.PeekChar();
			// The digit is only peeked here, so ParseCharBlock can still read it itself.
			if (!char.IsDigit((char)c))
			{
				throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.BlockExpectedDigit);
			}
			#endregion

			//Check for the special case where the element type is a char.  Handled totally differently below
			if (ElementType == typeof(char))
			{
				ParseCharBlock(reader, transaction);
				return;
			}

			// Consumes the digit peeked above; c keeps its value for the branch below.
			reader.Read();		//at this point we already verified that the first char after the pound is a digit.		
			//Now we need to switch for definite or indefinite length block
			if (c == '0')
			{
				//Indefinite Block
				T[] array = new T[1];
				int total = 0;
				int read = 0;
				byte lastByte = 0;
				int maxReadPerTime;

				if (ParsingCallback != null)
				{
					// With a callback each read holds at most one chunk, for example 1000 doubles
					// give 8000 bytes.
					maxReadPerTime = ChunkSize * ElementSize;
				}
				else
				{
					// Rounds the read size down to whole elements: a 1001-byte buffer with 4-byte
					// elements reads 1000 bytes at a time.
					maxReadPerTime = m_buffer.Length - (m_buffer.Length % BlockElementSize);
				}
				// The start notification goes out before any byte is read, so a failed read still
				// follows a start.
				DoFirstChunkCallback(transaction, ref tag);
				do
				{
					// keep reading indefinite block until stream is exhausted.
					read = reader.Read(m_buffer, 0, maxReadPerTime);
					if (read > 0)
					{
						// we can not take bytRead -1 in every case. This is used to detect the case where read
						// stopped after reading a complete block, and there is a newline left in the driver buffer.
						// But when NI-488 returns 0 (EOI condition), that means that this is the last chunk, and we
						// should look at the last byte.
						lastByte = m_buffer[read - 1];
					}
					if (read == 0 || read == 1)   // However, check that there are no special characters near the end.
					{
						// The newline fell exactly on a read boundary, so the previous pass
						// already held all the data.
						if (lastByte == '\n')
						{
							// This could be the case where we fall exactly on the end. Not a problem.
							break;
						}
						throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.BlockEndWithoutNewline);
					}

					if (read < maxReadPerTime || reader.PeekChar() == -1)
					{
						// If this is the last read and the last byte is not a newline, that is an error per SCPI.  Hmm.
						if (lastByte != '\n')
						{
							throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.BlockEndWithoutNewline);
						}
						// the last byte is the terminator, so one byte less is actually valid data.
						read--;
						// Check that the total number of bytes read is a multiple of the data size. This is
						// only checked for the last read, since parsers might parse before seeing the whole
						// stream.
						if (read % BlockElementSize != 0)
						{
							throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.IndefiniteBlockInvalidLength);
						}
					}
					// Swaps byte order before the bytes are reinterpreted as elements.
					ReverseEndianness(m_buffer, read);
					if (ParsingCallback == null)
					{
						// Appends at the element offset total / BlockElementSize, doubling the
						// array when it is too small.
						this.CopyBytesToElements(m_buffer, read, ref array, total / BlockElementSize, true);
					}
					else
					{
						// Each chunk gets a fresh array sized to fit, so the callback sees only
						// that chunk's elements.
						this.CopyBytesToElements(m_buffer, read, ref array, 0, false);
						this.DoIntermediateChunkCallback_Block(transaction, array, ref tag);
						array = new T[0];
					}

					total += read;
				} while (true);
				object parsedList;
				if (ParsingCallback == null)
				{
					// The array may be oversized from doubling, so the ListValue is limited to the
					// number of elements actually read.
					parsedList = new ListValue(array, 0, (total / BlockElementSize));
				}
				else
				{
					// With a callback the array here is empty and the data has already gone out in
					// chunks; this path still stores the value in the transaction, unlike the
					// definite path.
					parsedList = new ListValue(array);
					this.DoFinalChunkCallback(transaction, parsedList, ref tag);
				}

				transaction.AddValue(DataElement, parsedList);
			}
			else // definite length block
			{
				//At this point, totalBytesInBlockString is what we just read - the number of bytes as digits
				int numDigits = int.Parse(((char)c).ToString(), Scpi.CultureInfo);
				int numBytes = 0;

				for (int i = 0; i < numDigits; i++)
				{
					int nextByte = reader.PeekChar();
					// using int here as a convenience.
					// 16 digit (10 petabyte would need 55 bits) could never actually happen.
					if (!char.IsDigit((char)nextByte))
					{
						throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.BlockExpectedDigit);
					}
					reader.Read();
					numBytes = (10 * numBytes) + int.Parse(((char)nextByte).ToString(), Scpi.CultureInfo);
				}
				// The byte count must hold whole elements: "#16" with 4-byte elements leaves 2
				// extra bytes and is rejected.
				if (numBytes % BlockElementSize != 0)
				{
					throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.DefiniteBlockInvalidLength);
				}
				int maxReadPerTime = m_buffer.Length - (m_buffer.Length % BlockElementSize);
				int numElements = numBytes / BlockElementSize;
				T[] array;
				if (ParsingCallback == null)
				{
					// Starts at the smaller of one buffer's worth of elements and the total, then
					// grows as reads arrive.
					array = new T[Math.Min(maxReadPerTime / BlockElementSize, numElements)];
				}
				else
				{
					array = new T[Math.Min(ChunkSize, numElements)];
				}
				DoFirstChunkCallback(transaction, ref tag);
				int total = 0;
				int elements = 0;
				int read = 0;
				// A zero-length block skips the read loop and yields an empty list.
				if (numElements != 0)
				{
					do
					{
						// Each read is capped at the buffer size and at the bytes the header says
						// remain.
						read = reader.Read(m_buffer, 0, Math.Min(maxReadPerTime, numBytes - total));
						ReverseEndianness(m_buffer, read);
						if (ParsingCallback == null)
						{
							int needed = (total + read) / BlockElementSize;
							if (needed > array.Length)
							{
								// Grows to the larger of the needed size and double the current
								// size, never beyond numElements.
								Array.Resize(ref array, Math.Min(numElements, Math.Max(needed, 2 * array.Length)));
							}
							this.CopyBytesToElements(m_buffer, read, ref array, elements, true);
						}
						else
						{
							this.CopyBytesToElements(m_buffer, read, ref array, 0, false);
							this.DoIntermediateChunkCallback_Block(transaction, array, ref tag);
							// Next chunk array is sized for the following read: its byte size over
							// ElementSize.
							array = new T[Math.Min(maxReadPerTime, numBytes - total - read) / ElementSize];
						}
						total += read;
						// Element count is recomputed from total bytes so the next copy lands at
						// the right offset.
						elements = total / BlockElementSize;
					} while (total < numBytes && read != 0);
				}
				// The reader ran out before the header's byte count was reached; the callback
				// learns of the failure before the exception.
				if (total != numBytes)
				{
					// We have received an EOI or EOS before the number of bytes specified in block header has been read.
					// Send Block Length Error
					DoFailedChunkCallback(transaction, ref tag);
					throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.DefiniteBlockReceivedEndBeforeSpecifiedLength);
				}
				if (ParsingCallback == null)
				{
					// Limits the value to the elements actually filled, since the array may have
					// spare capacity.
					object parsedList = new ListValue(array, 0, elements);
					transaction.AddValue(DataElement, parsedList);
				}
				else
				{
					object parsedList = new ListValue(array);
					this.DoFinalChunkCallback(transaction, parsedList, ref tag);
				}
			}
		}

		/// <summary>
		/// Copies the bytes from a single read in a stream to the array being create to hold the binary block values.
		/// </summary>
		/// <param name="buffer">Bytes from this read</param>
		/// <param name="bytesRead">Number of bytes read</param>
		/// <param name="parsedArray">Our array of values</param>
		/// <param name="elementsSoFar">how many values are in the array already</param>
		/// <param name="superSizeMe">If true, the array is resized to be twice the new total, otherwise the array is made just large enough to hold the new total.</param>
		/// <remarks>We actually need 2 parameters: elementsSoFar and superSizeMe.  We could assume no data and the array being the size of elementsSoFar is okay, 
		/// but parsedArray could be a buffer.  Or maybe we couldn't supersize for a buffer case, but that would mean View notification instead of Model notification.
		///</remarks>
		private void CopyBytesToElements<T>(byte[] buffer, int bytesRead, ref T[] parsedArray, int elementsSoFar, bool superSizeMe) 
		{
			// Converts one read's worth of bytes into elements at offset elementsSoFar, growing
			// the array to twice the new total when superSizeMe is set and to the exact total
			// otherwise.
			int totalElements = elementsSoFar + (bytesRead / BlockElementSize);
			if (totalElements > parsedArray.Length)
			{
				int size;
				if (superSizeMe)
				{
					size = 2 * totalElements;
				}
				else
				{
					size = totalElements;
				}
				T[] temp = new T[size];
				parsedArray.CopyTo(temp, 0);
				parsedArray = temp;
			}

			if (ElementType == BlockElementType)
			{
				// When wire and list types match, the bytes are copied directly to the byte offset
				// elementsSoFar * ElementSize.
				Buffer.BlockCopy(buffer, 0, parsedArray, elementsSoFar * ElementSize, bytesRead);
			}
			else
			{
				if (BlockElementType == typeof(string) || BlockElementType.IsEnum || BlockElementType == typeof(char))
				{
					throw new InvalidCastException("Element type of string or enum for List Parameter is not valid for block data.  Blocks must be disabled.");
				}
				//read is the total bytes read is the last read.
				int count = bytesRead / ListValue.GetSizeOfType(BlockElementType);
				// Otherwise the bytes are first read as BlockElementType and each value converted:
				// 4 bytes of Int16 give 2 shorts, which become 2 doubles.
				Array array = Array.CreateInstance(BlockElementType, count);
				Buffer.BlockCopy(buffer, 0, array, 0, bytesRead);
				for (int i = 0; i < array.Length; i++)
				{
					//convert from the source type to the dest type
					object val = Convert.ChangeType(array.GetValue(i), ElementType, CultureInfo.InvariantCulture);
					parsedArray[elementsSoFar + i] = (T)val;
				}
			}
		}

		//This method reverses the endienness of passed in buffer if necessary.
		private void ReverseEndianness(byte[] buffer, int numBytes)
		{
			// endianness reversal of single bytes does not require any work
			if (BlockElementSize == 1)
			{
				return;
			}
			// True exactly when DoLittleEndian and BitConverter.IsLittleEndian differ.
			if ((DoLittleEndian && !BitConverter.IsLittleEndian) || (!DoLittleEndian && BitConverter.IsLittleEndian))
			{
				switch (BlockElementSize)
				{
					case 2:
						{
							int i = 0;
							do
							{
								Swap<byte>(ref buffer[i], ref buffer[i+1]);
								i += BlockElementSize;
							} while (i < numBytes);
							break;
						}
					case 4:
						{
							int i = 0;
							do
							{
								Swap<byte>(ref buffer[i], ref buffer[i+3]);
								Swap<byte>(ref buffer[i+1], ref buffer[i+2]);
								i += BlockElementSize;
							} while (i < numBytes);
							break;
						}
					case 8:
						{
							int i = 0;
							do
							{
								Swap<byte>(ref buffer[i], ref buffer[i + 7]);
								Swap<byte>(ref buffer[i + 1], ref buffer[i + 6]);
								Swap<byte>(ref buffer[i + 2], ref buffer[i + 5]);
								Swap<byte>(ref buffer[i + 3], ref buffer[i + 4]);
								i +=  BlockElementSize;
							} while (i < numBytes);
							break;
						}
					default: // 3 and above 8 not supported in general case
						{
							int i = 0;
							do
							{
								// General case: swaps bytes from both ends of each element toward
								// the middle.
								for (int j = i, k = i + BlockElementSize - 1;
									j < k;
									j++, k--)
								{
									Swap<byte>(ref buffer[j], ref buffer[k]);
								}
								i += BlockElementSize;
							} while (i < numBytes);
							break;
						}
				}
			}
		}

		/// <summary>
		/// Exchanges two values through their references; the swaps above use it on single bytes of
		/// the buffer.
		/// </summary>
		private static void Swap<T>(ref T val1, ref T val2) where T : struct
		{
			T temp = val1;
			val1 = val2;
			val2 = temp;
		}

		//Here we want to parse: "<parameter1>, <parameter1>, <parameter 3>"
		//Where 1..3 are all input parameters of the same type.
		internal virtual void ParseList(ScpiReader reader, UITransaction transaction, ref object tag)
		{
			object val = null;
			bool success = false;
			ArrayList list = new ArrayList();
			DoFirstChunkCallback(transaction, ref tag);
			try
			{
				int c;
				do
				{
					// Each element is parsed inside its own nested transaction, and the finally
					// below always ends it.
					transaction.BeginNestedTransaction(typeof(ListParameter), reader.PooledTransactions);
					try
					{
						try
						{
							InputParameter.ParseParameter(reader, transaction);
						}
						catch (InstrumentException)
						{
							DoFailedChunkCallback(transaction, ref tag);
							throw;
						}
						val = transaction.GetValue(InputParameter.DataElement);
					}
					finally
					{
						transaction.EndNestedTransaction();
					}

					//Convert to right type
					if (ElementType.IsEnum)
					{
						// Enum elements are built from the parsed value with Enum.ToObject rather
						// than Convert.ChangeType.
						list.Add(Enum.ToObject(ElementType, val));
					}
					else
					{
						try
						{
							// Converts with the invariant culture; a value that does not fit, such
							// as 300 into a byte, raises OverflowException and is reported as
							// DataOutOfRange.
							list.Add(Convert.ChangeType(val, ElementType,CultureInfo.InvariantCulture)); 
						}
						catch (OverflowException)
						{
							DoFailedChunkCallback(transaction, ref tag);
							throw new ConstraintException(ScpiStatusNumber.DataOutOfRange);
						}
					}
					// With a callback the list is flushed and replaced every ChunkSize elements,
					// so the final ListValue holds only the elements since the last flush.
					DoIntermediateChunkCallback_CSV(transaction, ref list, ref tag);
					reader.EatWhite();
					c = reader.PeekChar();
					// After an element only a comma, a semicolon, a newline or the end of the
					// stream may follow.
					if (c != ',' && c != ';' && c != '\n' && c != -1)
					{
						throw new InstrumentException(ScpiStatusNumber.InvalidSeparator, ScpiCustomStrings.CommaSeparatorExpected);
					}
					if (c == ',')
					{
						reader.ReadChar();	//eat the comma
						reader.EatWhite();
					}
				} while (c != ';' && c != '\n' && c != -1);
				val = new ListValue(list.ToArray(ElementType));
				success = true;
			}
			finally
			{
				// Exactly one of the final or failed notifications goes out from here, depending
				// on whether the loop completed.
				if (success)
				{
					DoFinalChunkCallback(transaction, val, ref tag);
				}
				else
				{
					DoFailedChunkCallback(transaction, ref tag);
				}
			}
			transaction.AddValue(DataElement, val);
		}

		/// <summary>
		/// Does the callback to indicate that the parsing operation was aborted due to an exception
		/// </summary>
		private void DoFailedChunkCallback(UITransaction transaction, ref object tag)
		{
			// Notify the model
			if (ParsingCallback != null)
			{
				// The failure notification carries no list.
				RunParsingChunkCallback(transaction.SessionId, ListParsingState.ParsingFailed, null, transaction.Snapshot, ref tag);
			}
		}


		/// <summary>
		/// Do the callbacks related to telling the UI how things are going
		/// </summary>
		private void RunParsingChunkCallback(SessionId sessionId, ListParsingState listParsingState, ListValue list, IDictionary hashtable, ref object tag)
		{
			int paramLength = 3 + m_callbackDataElements.Length;	//First is sessionId, then list parsing state, then n array valeus in their own data elements, then the list
			if (m_passTagParameter)
			{
				paramLength++;
			}
			object[] parameters = new object[paramLength];
			parameters[0] = sessionId;
			parameters[1] = listParsingState;
			parameters[2] = list;
			for (int i = 0; i < m_callbackDataElements.Length; i++)
			{
				parameters[3 + i] = hashtable[m_callbackDataElements[i]];
			}
			if (m_passTagParameter)
			{
				parameters[parameters.Length-1] = tag;
			}
			AgilentDelegate.Invoke(ParsingCallback, parameters);
			if (m_passTagParameter)    //note, since the tag is boxed, it gets a new ref position, so reassign it.
			{
				// The callback may replace the tag in the argument array, so it is copied back to
				// the caller's reference.
				tag = parameters[parameters.Length - 1];
			}
		}

		/// <summary>
		/// Calls PreFormattingCallback with sessionId, state, the callback data element values and
		/// optionally the tag, and returns its result as the total number of elements to format.
		/// </summary>
		private int RunFormattingStartCallback(SessionId sessionId, ListFormattingState listFormattingState, Hashtable hashtable, ref object tag)
		{
			int paramLength = 2 + m_callbackDataElements.Length;	//First is sessionId, then list formatting state, then n array valeus in their own data elements,
			if (m_passTagParameter)
			{
				paramLength++;
			}
			object[] parameters = new object[paramLength];
			parameters[0] = sessionId;
			parameters[1] = listFormattingState;
			for (int i = 0; i < m_callbackDataElements.Length; i++)
			{
				parameters[2 + i] = hashtable[m_callbackDataElements[i]];
			}
			if (m_passTagParameter)
			{
				parameters[parameters.Length - 1] = tag;
			}
			int maxListSize = (int)AgilentDelegate.Invoke(PreFormattingCallback, parameters);  //This delegate is totally different in nature than the other callback, so I did not write a wrapper.
			if (m_passTagParameter)    //note, since the tag is boxed, it gets a new ref position, so reassign it.
			{
				tag = parameters[parameters.Length-1];
			}
			return maxListSize;
		}

		protected bool PassTagParameter
		{
			get { return m_passTagParameter; }
			set { m_passTagParameter = value; }
		}

		/// <summary>
		/// Calls FormattingCallback with the same argument layout and returns the next chunk of
		/// values it supplies.
		/// </summary>
		private ListValue RunFormattingChunkCallback(SessionId sessionId, ListFormattingState listFormattingState, Hashtable hashtable, ref object tag)
		{
			int paramLength = 2 + m_callbackDataElements.Length;	//First is sessionId, then list formatting state, then n array valeus in their own data elements,
			if (m_passTagParameter)
			{
				paramLength++;
			}
			object[] parameters = new object[paramLength];
			parameters[0] = sessionId;
			parameters[1] = listFormattingState;
			for (int i = 0; i < m_callbackDataElements.Length; i++)
			{
				parameters[2 + i] = hashtable[m_callbackDataElements[i]];
			}
			if (m_passTagParameter)
			{
				parameters[parameters.Length-1] = tag;
			}
			ListValue list = (ListValue)AgilentDelegate.Invoke(FormattingCallback, parameters);  //This delegate is totally different in nature than the other callback, so I did not write a wrapper.
			if (m_passTagParameter)    //note, since the tag is boxed, it gets a new ref position, so reassign it.
			{
				tag = parameters[parameters.Length - 1];
			}
			return list;
		}

		private void DoFirstChunkCallback(UITransaction transaction, ref object tag)
		{
			// Notify the model
			if (ParsingCallback != null)
			{
				RunParsingChunkCallback(transaction.SessionId, ListParsingState.StartingParsing, null, transaction.Snapshot, ref tag);
			}
		}

		/// <summary>
		/// Has no null check of its own; the block parser calls it only when ParsingCallback is
		/// set.
		/// </summary>
		private void DoIntermediateChunkCallback_Block<T>(UITransaction transaction, T[] parsedList, ref object tag) 
		{
			RunParsingChunkCallback(transaction.SessionId, ListParsingState.ParsingInProgress, new ListValue(parsedList), transaction.Snapshot, ref tag);
		}

		private void DoIntermediateChunkCallback_CSV(UITransaction transaction, ref ArrayList parsedList, ref object tag)
		{
			// Notify the model
			if (ParsingCallback != null && parsedList.Count % m_callbackChunkSize == 0)
			{
				RunParsingChunkCallback(transaction.SessionId, ListParsingState.ParsingInProgress, new ListValue(parsedList.ToArray(ElementType)), transaction.Snapshot, ref tag);
				parsedList = new ArrayList();
			}
		}

		private void DoFinalChunkCallback(UITransaction transaction, object parsedValue, ref object tag)
		{
			// Notify the model
			if (ParsingCallback != null)
			{
				RunParsingChunkCallback(transaction.SessionId, ListParsingState.FinishedParsing, (ListValue)parsedValue, transaction.Snapshot, ref tag);
			}
		}

		//Was this parameter constructed such that block is accepted
		internal override bool IsValidFirstChar(char firstCharacter)
		{
			// Accepts '#' when block input is enabled, or any character the element parser
			// accepts.
			return (((firstCharacter == '#') && EnableBlockInput)
				|| ((InputParameter != null) && InputParameter.IsValidFirstChar(firstCharacter)));
		}

		/// <summary>
		/// The size of a read or write to Formattin/parsing Callbacks.
		/// </summary>
		protected int ChunkSize
		{
			get
			{
				return m_callbackChunkSize;
			}
			set
			{
				m_callbackChunkSize = value;
				// If the element type is string, the "ChunkSize" isn't
				// really accurate - it doesn't really limit the size of
				// the array in each callback.
				if (ElementType != typeof(string))
				{
					// Also resizes the shared buffer to exactly one chunk, for example 1000
					// doubles give 8000 bytes.
					BufferSize = value * ElementSize;
				}
			}
		}

		/// <summary>
		/// Set the callback that will be called any quasi arbitrary number of times
		/// while this list parameter is being parsed.
		/// </summary>
		protected Delegate ParsingCallback
		{
			get
			{
				return m_parsingCallback;
			}
			set
			{
				m_parsingCallback = value;
			}
		}

		/// <summary>
		/// Set the callback that will be called any quasi arbitrary number of times
		/// while this list parameter is being formatted.
		/// </summary>
		protected Delegate FormattingCallback
		{
			get { return m_formattingCallback; }
			set { m_formattingCallback = value; }
		}

		/// <summary>
		/// The callback that will be called just once before forrmatting begins
		/// </summary>
		protected Delegate PreFormattingCallback
		{
			get { return m_preFormattingCallback; }
			set { m_preFormattingCallback = value; }
		}

		//Parses ascii list inputs, block inputs, or data objects
		//Block data objects cab be Definite length or indefinite length
		//Ascii list data is: '<parameter1>, <parameter1>, <parameter 3>'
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
			// One tag object per parse is passed through every callback of that parse.
			object tag = null;
			int c = reader.PeekChar();
			try
			{
				//Look to see if we're dealing with block data
				if (c == '#' && EnableBlockInput)
				{
					ParseBlock(reader, transaction, ref tag);
				}
				//Look to see if we're dealing with list data
				else if (EnableAsciiListInput && InputParameter.IsValidFirstChar((char)c))
				{
					ParseList(reader, transaction, ref tag);		//comma separated list.  like freq input list
				}
				else if (IsOptional)
				{
					// An optional parameter with no recognizable input takes the element's current
					// default.
					object currentDefaultValue = DataElement.CurrentDefaultValue;
					transaction.AddValue(DataElement, currentDefaultValue);
				}
				else
				{
					throw new InstrumentException(ScpiStatusNumber.InvalidBlockData, ScpiCustomStrings.ListSawInvalidData);
				}
			}
			catch (OutOfMemoryException)
			{
				// Running out of memory on a large list is reported as an instrument error after
				// telling the callback that parsing failed.
				DoFailedChunkCallback(transaction, ref tag);
				throw new InstrumentException(ScpiStatusNumber.OutOfMemory, ScpiCustomStrings.ListOutOfMemory);
			}
		}

		//strings in block format need to be formatted a little differently since they're always byte arrays (unless unicode written with ascii enoding of course)
		//Note, a missing terminator is okay for char arrays since the end of the array signals the end of the block
		private void FormatCharBlockResponse(ScpiWriter writer, ListValue valueToFormat)
		{
			char[] chars = (char[])valueToFormat.ToArray();
			//determine count of bytes.
			int count = 0;
			if (chars.Length > 0)
			{
				count = CharEncoding.GetByteCount(chars);
			}
			//write "#"
			//write the the number of digits that will be used to describe the number of bytes
			//write the byte count
			writer.Write("#" + (count.ToString(CultureInfo.InvariantCulture)).Length.ToString(CultureInfo.InvariantCulture) + count.ToString(CultureInfo.InvariantCulture));
			//Now write the contents of the string until we're done.
			int i = 0;
			int idx = 0;
			// Chars per write are limited so their worst-case encoded size fits in the buffer.
			int charsPerWrite = m_buffer.Length / CharEncoding.GetMaxByteCount(1);
			while (i < count)
			{
				int length = Math.Min(chars.Length - idx, charsPerWrite);
				int written = CharEncoding.GetBytes(chars, idx, length, m_buffer, 0);
				writer.Write(m_buffer, 0, written);
				i += written;
				idx += length;
			}
		}

		//pass the correct value to the output parameter, and have it format the correct data into the buffer
		internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}
			object responseParameter = transaction.GetValue(DataElement);
			ListValue valueToFormat = responseParameter as ListValue;
			object tag = null;
			if (valueToFormat == null)
			{
				throw new ArgumentException("Value to format is not a ListValue", "transaction");
			}
			// The list is locked for the whole write so its contents hold still while they are
			// formatted.
			lock (((ICollection)valueToFormat).SyncRoot)
			{
				//Here we want to format something like: "<parameter1>, <parameter1>, <parameter 3>"
				//Where 1..3 are all response parameters of the same type.  Block format is 
				//#<num_digits><num_digits_convert_to_num_bytes><num_bytes><bytes>

				//If this method is called, the programmer expects we already know the format, and it's not indefinite
				switch (OutputFormat)
				{
					case ListResponseFormat.AsciiList:
						//If we have a list of length 0, we HAVE to have one of these 2 parameters.
						//Otherwise it's a driver bug and we should crash.
						if (valueToFormat.Length == 0)
						{
							if (EmptyListResponseEnabled)
							{
								if (valueToFormat.ElementType == typeof(double)
									|| valueToFormat.ElementType == typeof(float))
								{
									transaction.BeginNestedTransaction();
									try
									{
										transaction.AddValue(s_nanParameter.DataElement, double.NaN);
										s_nanParameter.FormatResponse(writer, transaction);
									}
									finally
									{
										transaction.EndNestedTransaction();
									}
									return;
								}
								else if (valueToFormat.ElementType.IsEnum)
								{
									transaction.BeginNestedTransaction();
									try
									{
										transaction.AddValue(s_noneParameter.DataElement, ListParameter.NoneEnum.None);
										s_noneParameter.FormatResponse(writer, transaction);
									}
									finally
									{
										transaction.EndNestedTransaction();
									}
									return;
								}
							}
							throw new InstrumentException(ScpiStatusNumber.SystemError,
								ScpiCustomStrings.ListIsEmpty);
						}
						Int32 currentlyFormatted = 0;
						Int32 currentIndex = 0;
						int total;
						// Without a pre-formatting callback the list's own length is the total;
						// with one, the callback supplies the total and the first chunk.
						if (this.PreFormattingCallback == null)
						{
							total = valueToFormat.Length;
						}
						else
						{
							total = RunFormattingStartCallback(transaction.SessionId, ListFormattingState.StartingFormatting, transaction.Snapshot, ref tag);
							valueToFormat = RunFormattingChunkCallback(transaction.SessionId, ListFormattingState.FormattingInProgress, transaction.Snapshot, ref tag);
						}

						for (Int32 i = 0; i < total; i++)
						{
							if (i > 0)
							{
								writer.Write(",");
							}
							transaction.BeginNestedTransaction();
							try
							{
								// When the current chunk is used up, the next is fetched and the
								// offset moves: with chunks of 100, element 100 starts the second
								// chunk at index 0.
								if (FormattingCallback != null && currentIndex == valueToFormat.Length)
								{
									currentIndex = 0;
									currentlyFormatted += valueToFormat.Length;
									valueToFormat = RunFormattingChunkCallback(transaction.SessionId, ListFormattingState.FormattingInProgress, transaction.Snapshot, ref tag);
								}
								// Each element is formatted through OutputParameter inside its own
								// nested transaction.
								transaction.AddValue(OutputParameter.DataElement, valueToFormat[i-currentlyFormatted]);
								OutputParameter.FormatResponse(writer, transaction);
							}
							finally
							{
								currentIndex++;
								transaction.EndNestedTransaction();

							}
						}
						if (FormattingCallback != null)
						{
							RunFormattingChunkCallback(transaction.SessionId, ListFormattingState.FinishedFormatting, transaction.Snapshot, ref tag);
						}
						break;
					case ListResponseFormat.DefiniteBlock:
					default:

						// Char lists are encoded through CharEncoding rather than copied as raw
						// element bytes.
						if (ElementType == typeof(char))
						{
							FormatCharBlockResponse(writer, valueToFormat);
							return;
						}
						Int32 currentlyFormattedBlock = 0;

						int totalBlock;
						if (this.PreFormattingCallback == null)
						{
							totalBlock = valueToFormat.Length;
						}
						else
						{
							totalBlock = RunFormattingStartCallback(transaction.SessionId, ListFormattingState.StartingFormatting, transaction.Snapshot, ref tag);
							valueToFormat = RunFormattingChunkCallback(transaction.SessionId, ListFormattingState.FormattingInProgress, transaction.Snapshot, ref tag);
						}
						int numBytes = 0;
						Int32 currentIndexBlock = 0;

						if (totalBlock > 0)
						{
							// Header length is elements times wire size: 3 doubles give 24 bytes
							// and the header "#224"; an empty list gives "#10".
							numBytes = (BlockElementSize) * totalBlock;
						}
						//write the '#'
						//write the the count of numDigits
						//write the buf
						writer.Write("#" + (numBytes.ToString(CultureInfo.InvariantCulture)).Length.ToString(CultureInfo.InvariantCulture) + numBytes.ToString(CultureInfo.InvariantCulture));



						//use the buffer in this object to write, unless it's not an even multiple
						if (ElementType == BlockElementType && PreFormattingCallback == null) //this is a special case where we can fill the buffer directly from the data without a bunch of CPU "IF" statements.
						{
							// Rounds the transfer size down to whole elements so no element is
							// split between writes.
							int maxIOTransferSize = m_buffer.Length - (m_buffer.Length % ElementSize);
							int currentStart = 0;
							int elementsRead;
							// The value FillBuffer returns is used as a byte count, both for the
							// write length and to advance currentStart, and the loop ends when it
							// is zero or less.
							while ((elementsRead = valueToFormat.FillBuffer(m_buffer, currentStart)) > 0)
							{
								if (ElementSize != 1)
								{
									if ((DoLittleEndian && !BitConverter.IsLittleEndian) || (!DoLittleEndian && BitConverter.IsLittleEndian))
									{
										int k = 0;
										do
										{
											// Reverses each element's bytes in place when the byte
											// order asked for differs from the machine's.
											Array.Reverse(m_buffer, k, ElementSize);
											k += ElementSize;
										} while (k < Math.Min(elementsRead, maxIOTransferSize));
									}
								}
								writer.Write(m_buffer, 0, Math.Min(elementsRead, maxIOTransferSize));
								currentStart += Math.Min(elementsRead, maxIOTransferSize);
							}
						}
						else                                   //if you have to convert to a different type, go extra slow byte by byte
						{
							// Slow path: each value is converted to BlockElementType, turned into
							// bytes, optionally reversed, and collected in the buffer before
							// writing.
							int maxIOTransferSize = m_buffer.Length - (m_buffer.Length % BlockElementSize);
							int bufferedBytes = 0;
							MemoryStream outStream = new MemoryStream(m_buffer);
							for (int i = 0; i < totalBlock; i++)
							{
								if (FormattingCallback != null && currentIndexBlock == valueToFormat.Length)
								{
									currentIndexBlock = 0;
									currentlyFormattedBlock += valueToFormat.Length;
									valueToFormat = RunFormattingChunkCallback(transaction.SessionId, ListFormattingState.FormattingInProgress, transaction.Snapshot, ref tag);
								}
								// Converts with the invariant culture, so with Int16 on the wire
								// 2.6 is sent as 3.
								ValueType val = (ValueType)Convert.ChangeType(valueToFormat[i - currentlyFormattedBlock], BlockElementType, CultureInfo.InvariantCulture);
								byte[] data = GetBytes(val);
								// Single-byte values have no byte order to reverse.
								if (data.Length > 1)
								{
									//Because of the way microprocessors store memory with the Least Significant Byte in lower memory addresses, AND most many devices out there are high speed devices based
									// on CPUs from Motorola or Sun (starting with 68K dev kits, etc), we have problems with communication between those devies and any Intel / AMD
									// based processing.  The DoLittleEndian is for when communcation is with the driver on a PC.  
									if ((DoLittleEndian && !BitConverter.IsLittleEndian) || (!DoLittleEndian && BitConverter.IsLittleEndian))
									{
										Array.Reverse(data, 0, data.Length);
									}
								}
								currentIndexBlock++;
								outStream.Write(data, 0, data.Length);
								bufferedBytes += data.Length;
								// Flushes on the last element or once the buffer reaches the
								// rounded transfer size.
								if (i == totalBlock - 1 || bufferedBytes >= maxIOTransferSize)   //either it's the last one, or we're almost full
								{
									// Only the first bufferedBytes bytes are sent, because
									// rewinding does not shrink the stream's length.
									writer.Write(outStream.ToArray(), 0, bufferedBytes);
									outStream.Seek(0, SeekOrigin.Begin);    //Position                               
									bufferedBytes = 0;
								}
							}
							if (FormattingCallback != null)
							{
								RunFormattingChunkCallback(transaction.SessionId, ListFormattingState.FinishedFormatting, transaction.Snapshot, ref tag);
							}
							outStream.Close();
						}
						break;

				}
			}
		}
		/// <summary>
		/// Shared parameter that formats the NaN sent for an empty double or float list.
		/// </summary>
		static DecimalNumericParameter s_nanParameter = new DecimalNumericParameter(new DoubleDataElement(0, new FixedAccuracy(5), true, -10, 10));
		/// <summary>
		/// Shared parameter that formats NONE for an empty enum list.
		/// </summary>
		static EnumParameter s_noneParameter = new EnumParameter(new EnumDataElement(ListParameter.NoneEnum.None));
	}

}
