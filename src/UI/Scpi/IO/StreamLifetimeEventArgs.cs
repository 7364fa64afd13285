using System;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// The stream that a <see cref="ScpiServer"/> has just created or is about to close. A
	/// handler of <see cref="ScpiServer.StreamCreated"/> may put a decorator of the stream in its
	/// place; the server then parses through that decorator.
	/// </summary>
	public class StreamLifetimeEventArgs : EventArgs
	{
		private ScpiStream m_stream;

		public StreamLifetimeEventArgs(ScpiStream stream)
		{
			m_stream = stream;
		}

		/// <summary>
		/// The stream of the connection.
		/// </summary>
		public ScpiStream Stream
		{
			get { return m_stream; }
			set { m_stream = value; }
		}
	}
}
