using System;
using System.IO;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>Stream used to encapsulate arbitrary data streams to allow Scpi parsing.  Uses two underlying streams for input and output.</summary>
	public class GenericScpiStream : CommonScpiStream
	{
		private Stream m_inputStream;
		private Stream m_outputStream;
		private bool m_disposed;
		private bool m_eosResetValue;
		/// <summary>
		/// The same stream serves as both input and output.
		/// </summary>
		internal GenericScpiStream(StatusSystem statusSystem, Stream inputOutputStream)
			: this(statusSystem, inputOutputStream, inputOutputStream)
		{
		}

		internal GenericScpiStream(StatusSystem statusSystem, Stream inputStream, Stream outputStream)
			: base("Generic", statusSystem)
		{
			this.m_inputStream = inputStream;
			this.m_outputStream = outputStream;
		}
		/// <summary>
		/// After close, every read, write, flush and capability query throws
		/// ObjectDisposedException through m_disposed instead of dereferencing the cleared streams.
		/// </summary>
		internal override void ActualClose()
		{
			base.ActualClose();
			m_disposed = true;
			m_inputStream = null;
			m_outputStream = null;
		}
		internal Stream InputStream
		{
			get
			{
				return m_inputStream;
			}
		}
		internal Stream ResponseStream
		{
			get
			{
				return m_outputStream;
			}
		}

		/// <summary>Gets and sets the EOS reset value.  If this value is <see langword='true'/>, a reset to the EOS
		/// detection state machine signaled by calling <see cref='ResetEos'/> will return <see langword='true'/>, and
		/// subsequently reset any transient counting state in the EOS detection state machine -- setting <see cref='EosResetValue'/>
		/// to <see langword='false'/> will cause all calls to <see cref='ResetEos'/> to return <see langword='false'/>.
		/// Default value is false.</summary>
		/// <value>Whether to reset EOS</value>
		/// <returns>Whether to reset EOS</returns>
		public bool EosResetValue
		{
			get
			{
				return m_eosResetValue;
			}
			set
			{
				m_eosResetValue = value;
			}
		}

		/// <summary>Terminates the current ongoing parse in a controlled fashion.  All parsing happens in a single threaded
		/// manner, either on a user created thread random/arbitrary thread, or on the UI thread.  In order to stop the
		/// parse of potentially long running and/or input driven scpi queries, <see cref='TerminateParsing'/> can be called
		/// to indicate to the parsing thread that parsing should begin shut down.  Termination will not happen instantly
		/// if the parser is blocked in a read from the input stream, as the parser will check on the next iteration if
		/// termination has been requested.</summary>
		public override void TerminateParsing()
		{
			base.TerminateParsing();
			// Once parsing is terminated, ResetEos returns false until EosResetValue is set again.
			m_eosResetValue = false;
		}
		/// <summary>
		/// The reasons argument is ignored. The answer depends only on EosResetValue.
		/// </summary>
		public override bool ResetEos(ScpiStream.EosReasons reasons)
		{
			return m_eosResetValue;
		}
		/// <summary>Forwards Read method call to the input stream.</summary>
		/// <param name='buffer'>Buffer to read data into</param>
		/// <param name='offset'>At what offset in buffer to begin writing</param>
		/// <param name='count'>Arbitrarily maximum amount of bytes to write</param>
		/// <returns>Number of bytes actually written to buffer from stream</returns>
		/// <seealso cref='Stream.Read' />
		protected override int ReadFromStream(byte[] buffer, int offset, int count)
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("GenericScpiStream");
			}
			int result = m_inputStream.Read(buffer, offset, count);
			return result;
		}
		/// <summary>Forwards Write method call to the output stream.</summary>
		/// <param name='buffer'>Buffer to write from</param>
		/// <param name='offset'>At what offset in buffer to begin reading</param>
		/// <param name='count'>Number of bytes to write</param>
		/// <param name='sendEnd'>This value is ignored</param>
		/// <seealso cref='Stream.Write' />
		protected override void WriteToStream(byte[] buffer, int offset, int count, bool sendEnd)
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("GenericScpiStream");
			}
			m_outputStream.Write(buffer, offset, count);
		}
		/// <summary>Calls Flush on the output stream.</summary>
		public override void Flush()
		{
			if (m_disposed)
			{
				throw new ObjectDisposedException("GenericScpiStream");
			}
			m_outputStream.Flush();
		}
		/// <summary>Gets value indicating if the stream is readable.</summary>
		/// <returns><see langword='true'/> if the stream is readable, false otherwise</returns>
		public override bool CanRead
		{
			get
			{
				if (m_disposed)
				{
					throw new ObjectDisposedException("GenericScpiStream");
				}
				return m_inputStream.CanRead;
			}
		}
		/// <summary>Gets value indicating if the stream is writable.</summary>
		/// <returns><see langword='true'/> if the stream is writable, false otherwise</returns>
		public override bool CanWrite
		{
			get
			{
				if (m_disposed)
				{
					throw new ObjectDisposedException("GenericScpiStream");
				}
				return m_outputStream.CanWrite;
			}
		}
	}
}
