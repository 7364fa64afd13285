using System;
using System.IO;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// The base of every stream a <see cref="ScpiServer"/> parses. It creates the session of the
	/// connection, counts the bytes of the program message being parsed, and keeps the events of
	/// the stream; a derived class moves the bytes.
	/// </summary>
	public abstract class CommonScpiStream : ScpiStream
	{
		private static readonly byte[] s_newline = new byte[] { 10 };

		private SessionId m_sessionId;
		private ScpiStream m_decoratedStream;
		private bool m_finalResponse;
		private long m_eomParsePosition;
		private int m_programMessageUnitPosition;
		private int m_maximumProgramMessageUnitSize = Int32.MaxValue;
		private EosReasons m_eosReasons;

		private EventHandler<SessionIdEventArgs> m_deadlocked;
		private EventHandler<DriverErrorEventArgs> m_driverError;
		private EventHandler<SessionIdEventArgs> m_deviceClearInitiated;
		private EventHandler<SessionIdEventArgs> m_deviceClearCompleting;
		private EventHandler<AddressStatusEventArgs> m_addressChanged;
		private EventHandler<AddressStatusEventArgs> m_remoteLocalChanged;
		private EventHandler<SessionIdEventArgs> m_trigger;
		private EventHandler<ServiceRequestEventArgs> m_serviceRequestChanged;
		private EventHandler<SessionIdEventArgs> m_queryInterrupted;
		private EventHandler<SessionIdEventArgs> m_queryUnterminated;

		/// <summary>
		/// Creates the stream and its session in <paramref name="statusSystem"/>.
		/// </summary>
		/// <param name="connectionName">The kind of connection, such as "Telnet"; it names the session.</param>
		/// <param name="statusSystem">The status system the session reports to.</param>
		internal CommonScpiStream(string connectionName, StatusSystem statusSystem)
		{
			m_sessionId = new ScpiSessionId(connectionName, statusSystem, this);
		}

		/// <summary>
		/// Reads bytes from the connection; 0 means the message or the connection has ended.
		/// </summary>
		protected abstract int ReadFromStream(byte[] buffer, int offset, int count);

		/// <summary>
		/// Writes bytes to the connection; <paramref name="sendEnd"/> marks the last bytes of a response.
		/// </summary>
		protected abstract void WriteToStream(byte[] buffer, int offset, int count, bool sendEnd);

		/// <summary>
		/// Reads from the connection and counts the bytes toward the program message and the
		/// program message unit being parsed.
		/// </summary>
		/// <exception cref="InstrumentException">The unit is longer than <see cref="MaximumProgramMessageUnitSize"/>.</exception>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int n = ReadFromStream(buffer, offset, count);
			if (n == 0)
			{
				m_eosReasons |= EosReasons.ProgramMessageTerminator;
				return 0;
			}
			m_eosReasons &= ~EosReasons.ProgramMessageTerminator;
			m_eomParsePosition += n;
			m_programMessageUnitPosition += n;
			if (m_programMessageUnitPosition > m_maximumProgramMessageUnitSize)
			{
				m_programMessageUnitPosition = 0;
				throw new InstrumentException(ScpiStatusNumber.TooMuchData, ScpiCustomStrings.PmuBytesExceeded,
					new object[] { m_maximumProgramMessageUnitSize });
			}
			return n;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			WriteToStream(buffer, offset, count, false);
		}

		/// <summary>
		/// Writes the newline that ends a response, with END, and sends the response.
		/// </summary>
		public override void WriteNewLineEnd()
		{
			WriteToStream(s_newline, 0, 1, true);
			Flush();
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// This stream is at the bottom of any chain of decorators.
		/// </summary>
		public override ScpiStream BaseScpiStream
		{
			get { return this; }
		}

		public override ScpiStream DecoratedStream
		{
			get { return m_decoratedStream; }
			protected internal set { m_decoratedStream = value; }
		}

		public override SessionId SessionId
		{
			get { return m_sessionId; }
			protected internal set { m_sessionId = value; }
		}

		public override bool FinalResponse
		{
			get { return m_finalResponse; }
			set { m_finalResponse = value; }
		}

		/// <summary>
		/// The number of bytes read of the program message being parsed.
		/// </summary>
		public override long EomParsePosition
		{
			get { return m_eomParsePosition; }
			set { m_eomParsePosition = value; }
		}

		public override int MaximumProgramMessageUnitSize
		{
			get { return m_maximumProgramMessageUnitSize; }
			set { m_maximumProgramMessageUnitSize = value; }
		}

		public override void ProgramMessageUnitParsed()
		{
			m_programMessageUnitPosition = 0;
		}

		public override void ResetProgramMessageUnitPosition()
		{
			m_programMessageUnitPosition = 0;
		}

		/// <summary>
		/// Ends the program message: the next message starts at position 0 and may give a final
		/// response again.
		/// </summary>
		internal override ScpiStatusNumber EndOfMessageParsed()
		{
			m_eomParsePosition = 0;
			m_finalResponse = false;
			return ScpiStatusNumber.NoError;
		}

		public override void ErrorProcessingComplete()
		{
		}

		public override void TerminateParsing()
		{
			m_eosReasons |= EosReasons.ParsingTerminated;
		}

		public override EosReasons WhyEos()
		{
			return m_eosReasons;
		}

		/// <summary>
		/// Closes the stream for good.
		/// </summary>
		internal override void ActualClose()
		{
			base.Close();
		}

		public override event EventHandler<SessionIdEventArgs> Deadlocked
		{
			add { m_deadlocked += value; }
			remove { m_deadlocked -= value; }
		}

		protected override void OnDeadlocked(SessionIdEventArgs e)
		{
			EventHandler<SessionIdEventArgs> handler = m_deadlocked;
			if (handler != null) handler(this, e);
		}

		public override event EventHandler<DriverErrorEventArgs> DriverError
		{
			add { m_driverError += value; }
			remove { m_driverError -= value; }
		}

		protected override void OnDriverError(DriverErrorEventArgs e)
		{
			EventHandler<DriverErrorEventArgs> handler = m_driverError;
			if (handler != null) handler(this, e);
		}

		public override event EventHandler<SessionIdEventArgs> DeviceClearInitiated
		{
			add { m_deviceClearInitiated += value; }
			remove { m_deviceClearInitiated -= value; }
		}

		public override event EventHandler<SessionIdEventArgs> DeviceClearCompleting
		{
			add { m_deviceClearCompleting += value; }
			remove { m_deviceClearCompleting -= value; }
		}

		protected internal override void OnDeviceClearInitiated(SessionIdEventArgs e)
		{
			EventHandler<SessionIdEventArgs> handler = m_deviceClearInitiated;
			if (handler != null) handler(this, e);
		}

		protected internal override void OnDeviceClearCompleting(SessionIdEventArgs e)
		{
			EventHandler<SessionIdEventArgs> handler = m_deviceClearCompleting;
			if (handler != null) handler(this, e);
		}

		public override event EventHandler<AddressStatusEventArgs> AddressChanged
		{
			add { m_addressChanged += value; }
			remove { m_addressChanged -= value; }
		}

		protected override void OnMyAddressChanged(AddressStatusEventArgs e)
		{
			EventHandler<AddressStatusEventArgs> handler = m_addressChanged;
			if (handler != null) handler(this, e);
		}

		public override event EventHandler<AddressStatusEventArgs> RemoteLocalChanged
		{
			add { m_remoteLocalChanged += value; }
			remove { m_remoteLocalChanged -= value; }
		}

		protected override void OnRemoteLocalChanged(AddressStatusEventArgs e)
		{
			EventHandler<AddressStatusEventArgs> handler = m_remoteLocalChanged;
			if (handler != null) handler(this, e);
		}

		public override event EventHandler<SessionIdEventArgs> Trigger
		{
			add { m_trigger += value; }
			remove { m_trigger -= value; }
		}

		protected override void OnTrigger(SessionIdEventArgs e)
		{
			EventHandler<SessionIdEventArgs> handler = m_trigger;
			if (handler != null) handler(this, e);
		}

		public override event EventHandler<ServiceRequestEventArgs> ServiceRequestChanged
		{
			add { m_serviceRequestChanged += value; }
			remove { m_serviceRequestChanged -= value; }
		}

		protected override void OnServiceRequest(ServiceRequestEventArgs e)
		{
			EventHandler<ServiceRequestEventArgs> handler = m_serviceRequestChanged;
			if (handler != null) handler(this, e);
		}

		public override event EventHandler<SessionIdEventArgs> QueryInterrupted
		{
			add { m_queryInterrupted += value; }
			remove { m_queryInterrupted -= value; }
		}

		protected override void OnQueryInterrupted(SessionIdEventArgs e)
		{
			EventHandler<SessionIdEventArgs> handler = m_queryInterrupted;
			if (handler != null) handler(this, e);
		}

		public override event EventHandler<SessionIdEventArgs> QueryUnterminated
		{
			add { m_queryUnterminated += value; }
			remove { m_queryUnterminated -= value; }
		}

		protected override void OnQueryUnterminated(SessionIdEventArgs e)
		{
			EventHandler<SessionIdEventArgs> handler = m_queryUnterminated;
			if (handler != null) handler(this, e);
		}
	}
}
