/*
 * Parses and formats SCPI string parameters, which are enclosed in a quote or an apostrophe and
 * escape that delimiter by doubling it. Parsing wraps the command reader in
 * ScpiStringBinaryReader, which consumes the opening delimiter, turns a doubled delimiter into
 * one, and reports end of data at the closing one. A TextUIAdapter reads that data into the
 * transaction. Formatting writes the enclosing double quotes itself and passes the adapter a
 * ScpiStringBinaryWriter, which doubles embedded double quotes and refuses every other kind of
 * write.
 */
using System;
using System.IO;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// A ScpiParameter that applies SCPI String parsing rules.
    /// Strings must begin with an unescaped delimeter (either quote or apostrophe).
    /// Characters are taken until another delimeter is detected.
    /// The terminating delimeter is discarded.
    /// Escaped delimeters are written as two consecutive normal quotes and are translated
    /// to one quote mark in the parsing.
    /// The parsing ends when the terminating delimeter appears or the String ends.
    /// </summary>
    public class StringParameter : ScpiParameter
    {
        private TextUIAdapter m_adapter;

        public StringParameter(StringDataElement dataElement)
            : base(dataElement)
        {
            // All value reading and writing goes through this adapter, bound to this parameter's
            // data element with format "G" and the SCPI culture.
            m_adapter = new TextUIAdapter(DataElement, "G", Scpi.CultureInfo);
        }

        /// <summary>
        /// The data element used by this parameter.
        /// </summary>
        public new StringDataElement DataElement
        {
            get
            {
                return (StringDataElement)(base.DataElement);
            }
        }

        internal override bool IsValidFirstChar(char firstCharacter)
        {
            // ParseParameter uses this to decide whether an optional string is present.
            return firstCharacter == '\'' || firstCharacter == '"';
        }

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
            // Peek rather than read, so the delimiter stays in place for the
            // ScpiStringBinaryReader constructor to consume. At end of input this is -1, whose
            // char cast matches neither delimiter.
            int c = reader.PeekChar();

            // An optional parameter without a leading delimiter takes the current default. A
            // required one goes on to the wrapping reader, whose constructor raises
            // InvalidStringData.
            if (IsOptional && !IsValidFirstChar((char)c))
            {
                transaction.AddValue(DataElement, DataElement.CurrentDefaultValue);
                return;
            }
            m_adapter.ReadValue(new ScpiStringBinaryReader(reader), transaction);
        }

        internal override void FormatResponse(ScpiWriter writer, UITransaction transaction)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // Responses always use double quotes, which is why the wrapping writer doubles only
            // '"'. Example: the value He said "hi" goes out as "He said ""hi""".
            writer.Write('"');
            // The wrapper is built on writer's BaseStream, cast to ScpiStream, so its output lands
            // between the two enclosing quotes.
            m_adapter.WriteValue(new ScpiStringBinaryWriter(writer.BaseStream), transaction);
            writer.Write('"');
        }

        private class ScpiStringBinaryWriter : ScpiWriter
        {
            public ScpiStringBinaryWriter(System.IO.Stream s)
                : base((ScpiStream)s)
            { }

            public override void Write(char[] value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                //Any embedded quote is written doubled
                string replacedValue = new string(value);
                // This is the one write the wrapper accepts. Example: the chars a"b become a""b.
                base.Write(replacedValue.Replace("\"", "\"\"").ToCharArray());
            }

            /// <summary>
            /// Every other overload throws, so the adapter can only emit text through
            /// Write(char[]), the path that escapes quotes.
            /// </summary>
            public override void Write(bool value)
            {
                throw new InvalidOperationException("Cannot write a bool to a ScpiStringWriter");
            }

            public override void Write(byte value)
            {
                throw new InvalidOperationException("Cannot write a byte to a ScpiStringWriter");
            }

            public override void Write(byte[] buffer)
            {
                throw new InvalidOperationException("Cannot write a byte[] to a ScpiStringWriter");
            }

            public override void Write(byte[] buffer, int index, int count)
            {
                throw new InvalidOperationException("Cannot write a byte[] with index and count to a ScpiStringWriter");
            }

            public override void Write(char ch)
            {
                throw new InvalidOperationException("Cannot write a char to a ScpiStringWriter");
            }

            public override void Write(char[] chars, int index, int count)
            {
                throw new InvalidOperationException("Cannot write a char[] with index and count to a ScpiStringWriter");
            }

            public override void Write(double value)
            {
                throw new InvalidOperationException("Cannot write a double to a ScpiStringWriter");
            }

            public override void Write(float value)
            {
                throw new InvalidOperationException("Cannot write a float to a ScpiStringWriter");
            }

            public override void Write(int value)
            {
                throw new InvalidOperationException("Cannot write a int to a ScpiStringWriter");
            }

            public override void Write(long value)
            {
                throw new InvalidOperationException("Cannot write a long to a ScpiStringWriter");
            }

            public override void Write(sbyte value)
            {
                throw new InvalidOperationException("Cannot write a sbyte to a ScpiStringWriter");
            }

            public override void Write(short value)
            {
                throw new InvalidOperationException("Cannot write a short to a ScpiStringWriter");
            }

            public override void Write(string value)
            {
                throw new InvalidOperationException("Cannot write a string to a ScpiStringWriter");
            }

            public override void Write(uint value)
            {
                throw new InvalidOperationException("Cannot write a uint to a ScpiStringWriter");
            }

            public override void Write(ulong value)
            {
                throw new InvalidOperationException("Cannot write a ulong to a ScpiStringWriter");
            }

            public override void Write(ushort value)
            {
                throw new InvalidOperationException("Cannot write a ushort to a ScpiStringWriter");
            }
        }

        private class ScpiStringBinaryReader : ScpiReader
        {
            /// <summary>
            /// Only the delimiter that opened the string can close or escape it. Example: inside a
            /// string opened with an apostrophe, a double quote is ordinary text.
            /// </summary>
            private int m_quoteChar;
            /// <summary>
            /// True after PeekChar has consumed one delimiter and is deciding whether the next
            /// character makes it an escaped pair; ReadChar clears it.
            /// </summary>
            bool m_ateQuote;
            /// <summary>
            /// The reader actually consumed. The base is given the same stream only to satisfy the
            /// ScpiReader constructor.
            /// </summary>
            CdfReader m_reader;

            public ScpiStringBinaryReader(ScpiReader s)
                : base(s.BaseStream as ScpiStream)
            {
                m_reader = s;
                // The opening delimiter is consumed here, so later peeks see only the string body.
                int temp = m_reader.PeekChar();
                switch (temp)
                {
                    case '"':
                    case '\'':
                        m_quoteChar = temp;
                        m_reader.Read();
                        break;
                    default:
                        throw new InstrumentException(ScpiStatusNumber.InvalidStringData, ScpiCustomStrings.StringNoLeadingQuote);
                }
            }

            public override int PeekChar()
            {
                int temp = m_reader.PeekChar();
                // Trace for 'a''b': after a, the first ' is eaten and the flag set. The next '
                // then returns as a literal apostrophe, and ReadChar consumes it. The final ' is
                // eaten, and the character after it ends the string with -1. Repeated peeks keep
                // returning -1 without consuming more.
                if (temp == m_quoteChar)
                {
                    if (m_ateQuote)
                    {
                        return m_quoteChar;
                    }
                    m_ateQuote = true;
                    //eat the quote since they must be doubled
                    m_reader.Read();
                    return PeekChar();
                }
                else
                {
                    if (m_ateQuote)
                    {
                        return -1;
                    }
                    else
                    {
                        switch (temp)
                        {
                            // The input ended before a closing delimiter, which is a SCPI string
                            // error rather than a plain end of data.
                            case -1:
                                throw new InstrumentException(ScpiStatusNumber.InvalidStringData, ScpiCustomStrings.StringNoTrailingQuote);
                        }
                        return temp;
                    }
                }
            }

            public override char ReadChar()
            {
                int temp = PeekChar();
                // -1 means the closing delimiter was reached, so there is nothing more to read
                // inside the string.
                if (temp < 0)
                {
                    throw new EndOfStreamException();
                }
                // Consumes the character PeekChar returned. For an escaped pair this is the second
                // delimiter, the first having been eaten inside PeekChar.
                m_reader.ReadChar();
                m_ateQuote = false;
                return (char)temp;
            }

            /// <summary>
            /// This and the remaining overrides pass straight to the wrapped reader, with no
            /// delimiter handling.
            /// </summary>
            public override int Read()
            {
                return m_reader.Read();
            }

            public override int Read(byte[] buffer, int index, int count)
            {
                return m_reader.Read(buffer, index, count);
            }

            public override int Read(char[] buffer, int index, int count)
            {
                return m_reader.Read(buffer, index, count);
            }

            public override bool ReadBoolean()
            {
                return m_reader.ReadBoolean();
            }

            public override byte ReadByte()
            {
                return m_reader.ReadByte();
            }

            public override byte[] ReadBytes(int count)
            {
                return m_reader.ReadBytes(count);
            }

            public override char[] ReadChars(int count)
            {
                return m_reader.ReadChars(count);
            }

            public override double ReadDouble()
            {
                return m_reader.ReadDouble();
            }

            public override short ReadInt16()
            {
                return m_reader.ReadInt16();
            }

            public override int ReadInt32()
            {
                return m_reader.ReadInt32();
            }

            public override long ReadInt64()
            {
                return m_reader.ReadInt64();
            }

            public override sbyte ReadSByte()
            {
                return m_reader.ReadSByte();
            }

            public override float ReadSingle()
            {
                return m_reader.ReadSingle();
            }

            public override string ReadString()
            {
                return m_reader.ReadString();
            }

            public override ushort ReadUInt16()
            {
                return m_reader.ReadUInt16();
            }

            public override uint ReadUInt32()
            {
                return m_reader.ReadUInt32();
            }

            public override ulong ReadUInt64()
            {
                return m_reader.ReadUInt64();
            }
        }
    }
}
