using System;
using System.IO;
using System.Text;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>
	/// Summary description for ScpiWriter.
	/// </summary>
	public class ScpiWriter : System.IO.BinaryWriter
	{
		/// <summary>
		/// Kept so that SessionId and FinalResponse can reach the ScpiStream, not just the base
		/// Stream.
		/// </summary>
		private ScpiStream m_stream;
		
		/// <summary>
		/// Initializes a new ScpiWriter
		/// </summary>
		/// <param name="stream">the stream to write to</param>
		public ScpiWriter(ScpiStream stream)
			: base(stream, Encoding.ASCII)
		{
			m_stream = stream;
		}
		
        public SessionId SessionId
        {
            get
            {
                return m_stream.SessionId;
            }
        }

		/// <summary>
		/// Writes the characters of a string; the string must not be null.
		/// </summary>
		/// <param name="value">The string to write</param>
		public override void Write(string value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			// Writes the characters without a length prefix, unlike BinaryWriter.Write(string), so
			// the text reaches the stream as plain ASCII.
			base.Write(value.ToCharArray());
		}
		
		public bool FinalResponse
		{
			get
			{
				return m_stream.FinalResponse;
			}
			set
			{
				m_stream.FinalResponse = value;
			}
		}
	}
}
