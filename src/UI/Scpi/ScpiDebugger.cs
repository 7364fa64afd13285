using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Agilent.Cdf.Api.Portability;
using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI.Scpi.IO;
using ErrorItem=
	Agilent.Cdf.Api.UI.Scpi.StatusInfo;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>
	/// The SCPI debugger.
	/// </summary>
	/// <remarks>
	///     This class intercepts SCPI transactions and publishes them as 
	///     <see cref="StatusQueueItem"/>s.
	/// </remarks>
	/// <example>
	/// <para>
	/// To attach a SCPI debugger to your instrument you can use the
	/// <c>ScpiDebugger</c> static method
	/// <see cref="ScpiDebugger.AttachToNewStreams"/> which will cause all new
	/// <see cref="SessionId"/>s to be created with a default SCPI debugger
	/// attached to them.
	/// </para>
	/// <para>
	/// Once the SCPI debugger has done something worthy of your notice it
	/// will appear in your <see cref="StatusQueue"/>.</para>
	/// </example>
	public sealed class ScpiDebugger
	{
		/// <summary>
		/// Commands longer than this are cut to this length and " ..." is appended when the
		/// transaction is logged, so a logged command holds at most 65529 characters.
		/// </summary>
		private const int c_maximumCommandStringLength = 65525;
		/// <summary>
		/// The text shown in a generated error message is cut to this many characters before the
		/// error marker goes in.
		/// </summary>
		private const int c_maximumCustomStringLength = 70;

		private ArrayList m_programMessageStatusQueueItem;
		private StringBuilder m_commandString;
		private int m_actualPmLength;

		private StringBuilder m_responseString;
		private int m_blockSize;

		//This is the location in the entire command where the current PMU ends
		//e.g. Water\n;
		private int m_pmuStartPosition;
		/// <summary>
		/// Shared by every debugger instance; each logged transaction is enqueued to every queue in
		/// this list.
		/// </summary>
		private static List<GuiErrorQueue> queueCollection = new List<GuiErrorQueue>();


		internal class ScpiDebuggerStream : ScpiStream.Decorator
		{
			private ScpiDebugger m_debugger;
			private byte[] m_oneByte = new byte[1];

			internal ScpiDebuggerStream(ScpiStream stream, ScpiDebugger debugger)
				:base(stream)
			{
				m_debugger = debugger;
			}


			public ScpiDebugger Debugger
			{
				get {return m_debugger;}
			}


			internal ScpiReader Reader
			{
				get {return m_debugger.Reader;}
				set {m_debugger.Reader = value;}
			}


			public override int Read(byte[] buffer, int offset, int count)
			{
				// Bytes the parser reads from the stream are what the host sent, so they are
				// logged as the command text.
				int n = base.Read(buffer, offset, count);
				m_debugger.AppendCommand(buffer, offset, n);
				return n;
			}


			public override int ReadByte()
			{
				int result = base.ReadByte();

				if(result != -1)
				{
					m_oneByte[0] = (byte)result;
					m_debugger.AppendCommand(m_oneByte, 0, 1);
				}
				else
				{
					// A zero-count append at end of stream syncs the program message length to the
					// logged command length without adding text.
					m_debugger.AppendCommand(m_oneByte, 0, 0);
				}

				return result;
			}


			public override void Write(byte[] buffer, int offset, int count)
			{
				// Bytes written out are the instrument's reply, so they are logged as the
				// response.
				base.Write(buffer, offset, count);
				m_debugger.AppendResponse(buffer, offset, count);
			}


			public override void ProgramMessageUnitParsed()
			{
				base.ProgramMessageUnitParsed();
				// Bytes the reader holds but has not parsed belong to the next unit.
				m_debugger.ProgramMessageUnitParsed(Reader == null ? 0 : Reader.NumCachedBytes);
			}


			internal override ScpiStatusNumber EndOfMessageParsed()
			{
				// The transaction is logged before the base call, so the log is taken and the
				// buffers reset before the base stream finishes the message.
				m_debugger.LogScpiTransaction();
				return base.EndOfMessageParsed();
			}
		}


		internal class ScpiDebuggerSessionId : SessionId.Decorator, IScpiSessionId
		{
			private ScpiDebugger m_debugger;
			private ScpiStream m_stream;


			public ScpiDebuggerSessionId(ScpiStream stream, ScpiDebugger debugger)
				:base(stream.SessionId)
			{
				m_stream = stream;
				m_debugger = debugger;
			}


			internal override void DoPublish(StatusQueueItem item)
			{
				// Publish only queues the item with its position; ReportScpiErrors then builds the
				// message and forwards it to the wrapped session.
				m_debugger.Publish(item);
				m_debugger.ReportScpiErrors();
			}


			public ScpiStream ScpiStream
			{
				get {return m_stream;}
			}
		}


		private ScpiStream m_stream;
		private ScpiReader m_reader;
		private SessionId m_sessionId;


		static ScpiDebugger()
		{
			// Hooks into test reset so tests can detach the global StreamCreated handler and
			// re-register the message catalog.
			TestUtil.OnCleanGlobalState += Test.CleanGlobalState;
			TestUtil.OnRestoreInitialState += Test.RestoreInitialState;
			Initialize();
		}

		private static void Initialize()
		{
			try
			{
				// A second registration throws ArgumentException, which is caught below, so
				// calling Initialize again is harmless.
				StatusSystem.RegisterMessageCatalog(typeof (DummyResource));
			}
			catch (ArgumentException)
			{
				//No need to do anything, DummyResource
				//is already registered
			}
		}


		/// <summary>
		/// Creates debugger instance
		/// </summary>
		/// <param name="stream">
		/// The SCPI stream on which the debugger will attach
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// If stream is null.  
		/// </exception>
		public ScpiDebugger(ScpiStream stream)
		{
			m_programMessageStatusQueueItem = new ArrayList();
			m_responseString = new StringBuilder(65535);
			m_commandString = new StringBuilder(65535);
			m_errorQueue = new Queue<ErrorItem>();

			// The wrapper stream and the wrapping session point at each other, so the session must
			// be set on the stream after both exist.
			m_stream = new ScpiDebuggerStream(stream, this);
			m_sessionId = new ScpiDebuggerSessionId(m_stream, this);
			m_stream.SessionId = m_sessionId;
			//Note m_stream is wrapped in order to intercept responses.
		}


		/// <summary>
		/// Creates debugger instance
		/// </summary>
		/// <param name="e">
		/// The SCPI stream lifetime event arguments through which the debugger
		/// will attach
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// If stream is null.  
		/// </exception>
		public ScpiDebugger(StreamLifetimeEventArgs e) : this(e.Stream)
		{
			// Hands the wrapped stream back through the event args, so the code that raised the
			// event goes on using the debugging stream.
			e.Stream = m_stream;
		}


		/// <summary>
		/// Calling this method causes all new
		/// <see cref="SessionId"/>s to be created with a default SCPI debugger
		/// attached to them.
		/// </summary>
		/// <remarks>
		/// This method calls
		/// <see cref="ScpiServer.StreamCreated"/>.  This is the same as
		/// manually calling <c>new ScpiDebugger</c> and passing in the
		/// <c>e.Stream</c> parameter provided to you in your event handler.
		/// </remarks>
		public static void AttachToNewStreams()
		{
			// Adding the handler twice would attach two debuggers to each new stream; each removal
			// below takes away only one.
			ScpiServer.StreamCreated += AttachScpiDebugger;
		}


		/// <summary>
		/// Reverses the effects of the
		/// <see cref="AttachToNewStreams"/> method.
		/// </summary>
		public static void DontAttachToNewStreams()
		{
			ScpiServer.StreamCreated -= AttachScpiDebugger;
		}


		private static void AttachScpiDebugger(object sender,
			StreamLifetimeEventArgs e)
		{
			new ScpiDebugger(e);
		}


		internal ScpiStream Stream
		{
			get {return m_stream;}
			private set {m_stream = value;}
		}


		private ScpiReader Reader
		{
			get {return m_reader;}
			set {m_reader = value;}
		}


		internal SessionId SessionId
		{
			get {return m_sessionId;}
			set {m_sessionId = value;}
		}


		/// <summary>
		/// Sets a GuiErrorQueue for this SessionId.
		/// </summary>
		/// <param name="queue">
		/// The GuiErrorQueue for this SessionId.
		/// <seealso cref="GuiErrorQueue"/>
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// If the GuiErrorQueue is already set.
		/// </exception>
		public static void AttachGuiErrorQueue(GuiErrorQueue queue)
		{
			// Nothing stops the same queue being added twice, and a queue added twice receives
			// each transaction twice.
			queueCollection.Add(queue);
		}


		private bool InDeviceClear()
		{
			return ((Stream.WhyEos() & ScpiStream.EosReasons.DeviceClear) != 0);
		}


		internal void Publish(StatusQueueItem item)
		{
			if(item == null)
			{
				throw new ArgumentNullException("item");
			}

			// Status ids outside the 16-bit signed range are rejected, since SCPI error numbers
			// must fit in it.
			int statusNumber = Convert.ToInt32(item.StatusId);

			if(statusNumber < -32768 || statusNumber > 32767)
			{
				throw Utilities.CreateArgumentOutOfRangeException("statusNumber",
					statusNumber, "SCPI error numbers must be between -32768 "
						+ "and 32767");
			}

			// Errors raised while a device clear is in progress are dropped, not queued.
			if(InDeviceClear())
			{
				return;
			}

			// The error position is the count of command bytes consumed so far, less the bytes the
			// reader has buffered but not yet parsed.
			int position = m_actualPmLength;

			if(Reader != null)
			{
				position -= Reader.NumCachedBytes;
			}
			m_errorQueue.Enqueue(CreateStatusInfo(position, item));
		}


		internal void AddLogItem(StatusInfo obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			m_programMessageStatusQueueItem.Add(obj);
		}


		private Queue<ErrorItem> m_errorQueue;

		private static bool IsQueryInterruptedOrUnterminated(
			ScpiStatusNumber statusId)
		{
			return (statusId == ScpiStatusNumber.QueryInterrupted
						|| statusId == ScpiStatusNumber.QueryUnterminated);
		}

		private static bool CustomMessageIsNullOrEmpty(ErrorItem e)
		{
			return String.IsNullOrEmpty(e.StatusItem.GetCustomStatusMessage(
				Scpi.CultureInfo));
		}


		internal void ReportScpiErrors()
		{
			// Drains every queued error; each one is logged for the transaction and then published
			// on the wrapped session.
			while(m_errorQueue.Count > 0)
			{
				ErrorItem errorItem = m_errorQueue.Dequeue();
				//The error item does not have any custom message that the
				//instrument implementor has provided.  So we should provide
				//a custom message.

				if(errorItem.StatusItem.StatusId is ScpiStatusNumber)
				{
					ScpiStatusNumber scpiStatusNumber =
						(ScpiStatusNumber)errorItem.StatusItem.StatusId;
					// A marked-up command is made the message only for SCPI errors with no custom
					// message, leaving out query interrupted and query unterminated.
					if(!IsQueryInterruptedOrUnterminated(scpiStatusNumber)
						&& CustomMessageIsNullOrEmpty(errorItem))
					{
						String command = m_commandString.ToString();
						// Takes only the current program message unit, from its start position to
						// the end of the command text logged so far.
						command = command.Substring(m_pmuStartPosition,
							m_commandString.Length - m_pmuStartPosition);

						int pmuRelativeErrorPosition = errorItem.StatusPosition
							- m_pmuStartPosition;

						if(command.Length > c_maximumCustomStringLength)
						{
							command = command.Substring(0,
								c_maximumCustomStringLength);
						}

						// If the error lies past the cut text, the marker goes at the end after
						// "..."; for example, an error at unit offset 90 with text cut to 70
						// characters gives the first 70 characters followed by "...<Err>".
						if(pmuRelativeErrorPosition > command.Length)
						{
							command = command.Insert(command.Length,
								"...<Err>");
						}
						else
						{
							command = command.Insert(pmuRelativeErrorPosition,
								"<Err>");
						}

						//Trim trailing newline
						command = command.TrimEnd('\n');

						//Remove embedded \r's
						command = command.Replace("\r", "");

						errorItem = new StatusInfo(errorItem.StatusPosition,
							new StatusQueueItem(errorItem.StatusItem.Severity,
												errorItem.StatusItem.StatusId,
												DummyResource.AsIs, command));
					}
				}
				AddLogItem(errorItem);
				m_sessionId.DecoratedSessionId.DoPublish(errorItem.StatusItem);
			}
		}


		internal int CommandStringLength
		{
			get {return m_commandString.Length;}
		}


		private static class Test
		{
			public static void CleanGlobalState(object sender, EventArgs e)
			{
				ScpiServer.StreamCreated -= AttachScpiDebugger;
			}


			public static void RestoreInitialState(object sender, EventArgs e)
			{
				ScpiDebugger.Initialize();
			}
		}


		internal void LogScpiTransaction()
		{
			ICollection<StatusInfo> statuses =
					new List<StatusInfo>(m_programMessageStatusQueueItem.Count);
			int i;
			// Copies the logged items into a typed list before the list is cleared at the end of
			// this method.
			for(i = 0; i < m_programMessageStatusQueueItem.Count; ++i)
			{
				statuses.Add((StatusInfo)m_programMessageStatusQueueItem[i]);
			}

			// Both strings are cut to the same limit, so the log shows at most 65525 characters of
			// each plus " ...".
			if(m_commandString.Length > c_maximumCommandStringLength)
			{
				m_commandString.Remove(c_maximumCommandStringLength,
					m_commandString.Length - c_maximumCommandStringLength);
				m_commandString.Append(" ...");
			}

			if(m_responseString.Length > c_maximumCommandStringLength)
			{
				m_responseString.Remove(c_maximumCommandStringLength,
					m_responseString.Length - c_maximumCommandStringLength);
				m_responseString.Append(" ...");
			}
			TransactionInfo info = CreateTransactionInfo(
					m_commandString.ToString(),
					m_responseString.ToString(),
					statuses);
			StatusQueueItem item = new StatusQueueItem(
				info,
                StatusSeverity.Information,
				ScpiStatusNumber.SystemError);
			item.SessionId = this.SessionId;
			foreach (GuiErrorQueue guiQueue in queueCollection)
			{
				guiQueue.Enqueue(item);
			}
			m_programMessageStatusQueueItem.Clear();
			// Resets all per-message state so the next program message starts at position 0 with
			// no errors carried over.
			m_responseString = new StringBuilder(65535);
			m_commandString = new StringBuilder(65535);
			m_actualPmLength = 0;
			m_pmuStartPosition = 0;
			m_errorQueue.Clear();
		}


		internal void ProgramMessageUnitParsed(int putBackLength)
		{
			// The unit start moves back by the bytes put back, so that text counts as part of the
			// next unit.
			m_pmuStartPosition = m_commandString.Length - putBackLength;
		}


		internal void AppendResponse(byte[] responseBytes, int offset,
			int count)
		{
			if(responseBytes == null)
			{
				throw new ArgumentNullException("responseBytes");
			}
			if(offset + count > responseBytes.Length)
			{
				//Note: Don't change this error message, because it is tested.
				throw new ArgumentOutOfRangeException("count",
					"offset + count > responseBytes.Length");
			}

			// The response is capped at 65526 characters; once the cap is reached, further bytes
			// are dropped without an error.
			int n = Math.Min(65526 - m_responseString.Length, count);
			if (n > 0)
			{
				m_responseString.Append(Encoding.ASCII.GetChars(responseBytes,
					offset, n));
			}
		}


		internal void AppendCommand(string command)
		{
			m_commandString.Append(command);
			m_actualPmLength = m_commandString.Length;
		}


		internal void AppendCommand(byte[] commandBytes, int offset, int count)
		{
			if(commandBytes == null)
			{
				throw new ArgumentNullException("commandBytes");
			}
			if(offset + count > commandBytes.Length)
			{
				throw new ArgumentOutOfRangeException("count",
					"offset + count > commandBytes.Length");
			}
			if(offset < 0)
			{
				throw Utilities.CreateArgumentOutOfRangeException("offset",
					offset, "offset cannot be negative");
			}

			if(count < 0)
			{
				throw Utilities.CreateArgumentOutOfRangeException("count",
					count, "count cannot be negative");
			}

			// A zero count, as at end of stream, only brings the program message length back in
			// line with the logged text.
			if(count == 0)
			{
				m_actualPmLength = m_commandString.Length;
				return;
			}

			m_actualPmLength += count;

			// Single-byte reads are logged as text; the first one after a block closes the block
			// summary, for example "<block, length = 512>".
			if(count == 1)
			{
				if(m_blockSize > 0)
				{
					m_commandString.Append(
						m_blockSize.ToString(Scpi.CultureInfo));
					m_commandString.Append('>');
					m_actualPmLength = m_commandString .Length;
					m_blockSize = 0;
				}

				int n = Math.Min(c_maximumCommandStringLength -
					m_commandString.Length, count);
				if (n > 0)
				{
					m_commandString.Append(
						Encoding.ASCII.GetChars(commandBytes, offset, n));
					m_actualPmLength = m_commandString.Length;
				}
				return;
			}
			else
			{
				// Multi-byte reads are treated as block data: only the "<block, length = " prefix
				// and a running byte count are kept, not the bytes.
				if(m_blockSize == 0)
				{
					//Note: This string is also a token used to create an
					//<err> node below.  If you change this, you must change
					//the below code too.
					m_commandString.Append("<block, length = ");
					m_blockSize += count;
					return;
				}

				m_blockSize += count;
			}
		}


		internal StatusInfo CreateStatusInfo(int errorPosition,
			StatusQueueItem item)
		{
			return new StatusInfo(errorPosition, item);
		}


		internal TransactionInfo CreateTransactionInfo(string programMessage,
			string response, ICollection<StatusInfo> errorInformation)
		{
			return new TransactionInfo(programMessage, response, errorInformation);
		}
	}
}
