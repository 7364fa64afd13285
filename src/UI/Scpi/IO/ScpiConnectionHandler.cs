using System;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// Serves one connection: registers its session, lets the listeners of
	/// <see cref="ScpiServer.StreamCreated"/> see the stream, ties an IEEE 488 stream's status byte
	/// to the driver, parses until the stream ends, and then undoes each step in reverse.
	/// </summary>
	internal class ScpiConnectionHandler
	{
		private ScpiParser m_parser;
		private ScpiStream m_stream;
		private ScpiServer m_server;

		internal ScpiConnectionHandler(ScpiParser parser, ScpiStream stream, ScpiServer server)
		{
			if (parser == null)
			{
				throw new ArgumentNullException("parser");
			}
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			m_parser = parser;
			m_stream = stream;
			m_server = server;
		}

		/// <summary>
		/// Serves the connection on the calling thread until the stream ends. Nothing escapes:
		/// this usually runs on a thread of its own.
		/// </summary>
		internal void HandleThread()
		{
			ScpiStatusSystem statusSystem = m_parser.Tree.StatusSystem;
			SessionId sessionId = m_stream.SessionId;
			Ieee488Stream ieee488Stream = m_stream as Ieee488Stream;
			bool sessionAdded = false;
			bool streamCreated = false;
			bool clientAdded = false;
			try
			{
				statusSystem.InternalAddSessionId(sessionId);
				sessionAdded = true;
				ScpiStream stream = m_server.OnStreamCreated(new StreamLifetimeEventArgs(m_stream));
				streamCreated = true;
				if (ieee488Stream != null)
				{
					statusSystem.GpibStatusByte.AddClient(ieee488Stream, sessionId);
					clientAdded = true;
				}
				m_parser.ParseMessages(stream);
			}
			catch (Exception e)
			{
				Report(e);
			}
			finally
			{
				try
				{
					if (clientAdded)
					{
						statusSystem.GpibStatusByte.RemoveClient(sessionId);
					}
					if (streamCreated)
					{
						m_server.OnStreamClosing(new StreamLifetimeEventArgs(m_stream));
					}
					if (sessionAdded)
					{
						statusSystem.InternalRemoveSessionId(sessionId);
					}
				}
				catch (Exception e)
				{
					Report(e);
				}
				finally
				{
					m_server.StreamEnded(m_stream);
					try
					{
						m_stream.ActualClose();
					}
					catch (Exception e)
					{
						Report(e);
					}
				}
			}
		}

		/// <summary>
		/// Writes an exception of the connection thread to the event log.
		/// </summary>
		private void Report(Exception e)
		{
			if (e is ObjectDisposedException)
			{
				// The server or the status system was disposed while the connection ended.
				return;
			}
			try
			{
				EventLogHelper.WriteEntry("SCPI connection " + m_stream.SessionId + ": " + e,
					EventLogEntryType.Error, EventId.UnexpectedException);
			}
			catch (Exception)
			{
				// Nothing is left to report to.
			}
		}
	}
}
