using System;
using System.IO;
using System.Text;

using Agilent.Cdf.Api.Portability;
using Agilent.Cdf.Api.UI;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// A class to handle the lifetime of RawIoSockets and RawIoStreams.
	/// </summary>
	/// <remarks>
	/// This class handles incoming connections and processes them.  When the
	/// <see cref="ScpiServer.HandleStream"/> or
	/// <see cref="ScpiServer.StartStream"/> method is called, then a new thread
	/// is created and it is handed off to the <see cref="ScpiParser"/> passed
	/// into the constructor.  The stream is closed when the
	/// <see cref="SessionId.Close"/> method is called from some user code or
	/// from within your implementation as shaped by the
	/// <see cref="ScpiParser"/> or tree.
	/// </remarks>
	public class GenericScpiServer : ScpiServer
	{
		private ScpiParser m_scpiParser;

		/// <summary>
		/// Creates an instance of a server.
		/// </summary>
		/// <param name="scpiParser">
		/// Handles shaping incoming incoming streams.
		/// Must not be <see langword="null"/>.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="scpiParser"/> is <see langword="null"/>.
		/// </exception>
		public GenericScpiServer(ScpiParser scpiParser)
		{
			if (scpiParser == null)
			{
				throw new ArgumentNullException("scpiParser");
			}
			m_scpiParser = scpiParser;
		}


		/// <summary>
		/// Creates a new <see cref="ScpiSocket"/> and does not handle any data
		/// until <see cref="ScpiStream.WaitForEosAndProcess"/> is called, in
		/// which case the entire stream will be processed.  No thread is created.
		/// This method is useful in tests where data needs to be set up before
		/// reading and shaping.
		/// </summary>
		/// <param name="inputStream">
		/// An <see cref="IoStream"/> containing data to be shaped.
		/// </param>
		/// <param name="responseStream">
		/// An <see cref="IoStream"/> to contain the response from the instrument
		/// after the <paramref name="inputStream"/> is shaped.
		/// </param>
		public void StartConnection(Stream inputStream, Stream responseStream)
		{
			GenericScpiStream scpiStream = new GenericScpiStream(
				(StatusSystem) m_scpiParser.Tree.StatusSystem, inputStream,
				responseStream);
			// The connection is created in the calling thread without processing input, as the
			// summary above describes.
			CreateThreadNow(scpiStream, "Generic connection thread",
				m_scpiParser);
		}


		/// <summary>
		/// Handles data arriving on the specified streams.
		/// </summary>
		/// <param name="inputStream">
		/// An <see cref="IoStream"/> containing data to be shaped.
		/// </param>
		/// <param name="responseStream">
		/// An <see cref="IoStream"/> to contain the response from the instrument
		/// after the <paramref name="inputStream"/> is shaped.
		/// </param>
		public void HandleConnection(Stream inputStream, Stream responseStream)
		{
			GenericScpiStream scpiStream = new GenericScpiStream(
				(StatusSystem) m_scpiParser.Tree.StatusSystem, inputStream,
				responseStream);
			ScpiConnectionHandler handler =
				new ScpiConnectionHandler(m_scpiParser, scpiStream, this);
			// Runs on the calling thread and returns only after the handler finishes with the
			// streams.
			handler.HandleThread();
		}


		/// <summary>
		/// Creates a new <see cref="ScpiSocket"/> and does not handle any data
		/// until <see cref="ScpiStream.WaitForEosAndProcess"/> is called, in
		/// which case the entire stream will be processed.  No thread is created.
		/// This method is useful in tests where data needs to be set up before
		/// reading and shaping.
		/// </summary>
		/// <returns>
		/// A <see cref="SessionId" /> representing the connection that can be
		/// passed to the <see cref="Parse"/> method.
		/// </returns>
		/// <remarks>
		/// This method will cause the <see cref="StreamCreated"/> event to be
		/// called on the <b>this</b> <see cref="ScpiServer" />.
		/// </remarks>
		public SessionId CreateConnection()
		{
			MemoryStream inputStream = new MemoryStream();
			MemoryStream responseStream = new MemoryStream();

			GenericScpiStream scpiStream = new GenericScpiStream(
				(StatusSystem) m_scpiParser.Tree.StatusSystem, inputStream,
				responseStream);
			// The session is registered with the status system before StreamCreated is raised, so
			// handlers see a known session.
			m_scpiParser.Tree.StatusSystem.InternalAddSessionId(
				scpiStream.SessionId);

			ScpiStream newStream = OnStreamCreated(
				new StreamLifetimeEventArgs(scpiStream));

			// A StreamCreated handler such as the debugger may swap in a wrapped stream, so the
			// session is taken from the returned stream.
			return newStream.SessionId;
		}


		private GenericScpiStream RetrieveStream(SessionId sessionId)
		{
			IScpiSessionId scpiSessionId = sessionId as IScpiSessionId;
			if (scpiSessionId == null)
			{
				throw new ArgumentException("SessionId not an instance of " +
					"ScpiSessionId.", "sessionId");
			}
			// BaseScpiStream gets past any wrapping, such as the debugger's, to reach the
			// GenericScpiStream beneath; the cast fails for sessions not made here.
			return (GenericScpiStream)scpiSessionId.ScpiStream.BaseScpiStream;
		}


		/// <summary>
		/// Parses a given SCPI command using a previously created session on
		/// this <see cref="ScpiServer"/>.
		/// </summary>
		/// <param name="sessionId">
		/// A <see cref="SessionId"/> obtained by calling
		/// <see cref="CreateConnection"/> or
		/// <see cref="ScpiSocket.SessionId"/>.
		/// </param>
		/// <param name="scpiCommand">
		/// The SCPI command to be parsed.
		/// </param>
		/// <returns>
		/// The response to the SCPI command.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// <paramref name="sessionId"/> was of the wrong type or was not created
		/// by this <see cref="ScpiServer"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="sessionId"/>
		/// is <see langword="null"/>.</exception>
		public string Parse(SessionId sessionId, string scpiCommand)
		{
			if (sessionId == null)
			{
				throw new ArgumentNullException("sessionId");
			}

			IScpiSessionId scpiSessionId = sessionId as IScpiSessionId;
			if (scpiSessionId == null)
			{
				throw new ArgumentException("SessionId not an instance of " +
					"ScpiSessionId.", "sessionId");
			}

			GenericScpiStream stream = RetrieveStream(sessionId);
			MemoryStream inputStream = (MemoryStream)stream.InputStream;
			MemoryStream responseStream = (MemoryStream)stream.ResponseStream;
			// The input is cleared and rewound and the response is emptied for each call, so every
			// call parses only its own command and returns only its own reply.
			inputStream.SetLength(0);
			// Non-ASCII characters in the command are replaced during ASCII encoding.
			byte [] commandBytes = Encoding.ASCII.GetBytes(scpiCommand);
			inputStream.Write(commandBytes, 0, commandBytes.Length);
			inputStream.Position = 0;
			responseStream.SetLength(0);
			m_scpiParser.ParseMessages(scpiSessionId.ScpiStream);
			byte [] resultBytes = responseStream.ToArray();
			string result = Encoding.ASCII.GetString(resultBytes, 0,
				resultBytes.Length);
			return result;
		}


		/// <summary>
		/// Closes a given session.
		/// </summary>
		/// <param name="sessionId">
		/// A <see cref="SessionId"/> obtained by calling
		/// <see cref="CreateConnection"/> or
		/// <see cref="ScpiSocket.SessionId"/>.
		/// </param>
		/// <exception cref="ArgumentException">
		/// <paramref name="sessionId"/> was of the wrong type or
		/// was not created by this <see cref="ScpiServer"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="sessionId"/>
		/// is <see langword="null"/>.</exception>
		/// <remarks>
		/// This method will cause the <see cref="StreamClosing"/> event on
		/// the <see cref="ScpiServer"/> to be called.
		/// </remarks>
		public void CloseConnection(SessionId sessionId)
		{
			if (sessionId == null)
			{
				throw new ArgumentNullException("sessionId");
			}
			GenericScpiStream stream = RetrieveStream(sessionId);
			MemoryStream inputStream = (MemoryStream)stream.InputStream;
			MemoryStream responseStream = (MemoryStream)stream.ResponseStream;
			// StreamClosing is raised before the session is removed and the streams are closed, so
			// handlers still see an open session.
			OnStreamClosing(new StreamLifetimeEventArgs(stream));
			m_scpiParser.Tree.StatusSystem.InternalRemoveSessionId(
				stream.SessionId);
			inputStream.Close();
			responseStream.Close();
			stream.ActualClose();
		}


		internal string Parse(string scpiCommand)
		{
			string result = "";
			// Parses a single command on a throwaway connection that is disposed afterwards.
			using (MemoryStream inputStream = new MemoryStream(
				Encoding.ASCII.GetBytes(scpiCommand)))
			{
				using (MemoryStream responseStream = new MemoryStream())
				{
					HandleConnection(inputStream, responseStream);
					byte [] resultBytes = responseStream.ToArray();
					result = Encoding.ASCII.GetString(resultBytes, 0,
						resultBytes.Length);
				}
			}
			return result;
		}
	}
}
