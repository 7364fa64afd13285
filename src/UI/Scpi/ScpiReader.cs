using System;
using System.IO;
using System.Text;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// Reads program messages from a <see cref="ScpiStream"/>. It keeps its own one-byte
    /// lookahead, so PeekChar also works on network streams that cannot seek; PeekChar returns -1
    /// when the stream has no more data for the current message.
    /// </summary>
    internal class ScpiReader : CdfReader
    {
        private const int NL = 10;

        private ScpiStream m_stream;
        private byte[] m_oneByte = new byte[1];
        private bool m_havePeeked;
        private int m_peeked;

        public ScpiReader(ScpiStream stream)
            : base(stream, Encoding.ASCII)
        {
            m_stream = stream;
        }

        /// <summary>
        /// The session of the stream being read.
        /// </summary>
        public SessionId SessionId
        {
            get { return m_stream.SessionId; }
        }

        /// <summary>
        /// The number of bytes taken from the stream but not yet handed to the parser.
        /// </summary>
        public int NumCachedBytes
        {
            get { return m_havePeeked ? 1 : 0; }
        }

        public override int PeekChar()
        {
            if (!m_havePeeked)
            {
                if (m_stream.Read(m_oneByte, 0, 1) == 0)
                {
                    return -1;
                }
                m_peeked = m_oneByte[0];
                m_havePeeked = true;
            }
            return m_peeked;
        }

        public override int Read()
        {
            int c = PeekChar();
            m_havePeeked = false;
            return c;
        }

        public override char ReadChar()
        {
            int c = Read();
            if (c == -1)
            {
                throw new EndOfStreamException();
            }
            return (char)c;
        }

        public override byte ReadByte()
        {
            return (byte)ReadChar();
        }

        public override int Read(byte[] buffer, int index, int count)
        {
            if (count <= 0)
            {
                return 0;
            }
            int n = 0;
            if (m_havePeeked)
            {
                buffer[index] = (byte)Read();
                n = 1;
            }
            return n + m_stream.Read(buffer, index + n, count - n);
        }

        public override int Read(char[] buffer, int index, int count)
        {
            int n = 0;
            int c;
            while (n < count && (c = Read()) != -1)
            {
                buffer[index + n++] = (char)c;
            }
            return n;
        }

        /// <summary>
        /// Skips IEEE 488.2 white space: every character up to and including the space, except
        /// the newline that ends a message.
        /// </summary>
        public void EatWhite()
        {
            int c;
            while ((c = PeekChar()) != -1 && c <= 32 && c != NL)
            {
                Read();
            }
        }

        /// <summary>
        /// Starts counting a new program message unit on the stream.
        /// </summary>
        public void ResetProgramMessageUnitPosition()
        {
            m_stream.ResetProgramMessageUnitPosition();
        }
    }
}
