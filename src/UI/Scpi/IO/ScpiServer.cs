using System;
using System.Collections.Generic;
using System.Threading;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// The base of every SCPI server. A server hands each connection's stream to a
	/// <see cref="ScpiConnectionHandler"/> on a thread of its own, and tells the listeners of
	/// <see cref="StreamCreated"/> and <see cref="StreamClosing"/> about the streams of every server.
	/// </summary>
	public abstract class ScpiServer : IDisposable
	{
		/// <summary>
		/// The streams being served, keyed by the stream the server created (not a decorator a
		/// listener may have put in its place), with the thread that parses each.
		/// </summary>
		private Dictionary<ScpiStream, Thread> m_streams = new Dictionary<ScpiStream, Thread>();
		private bool m_disposed;

		/// <summary>
		/// Occurs when any server has created a stream, before it is parsed; the sender is the
		/// server. A handler may replace <see cref="StreamLifetimeEventArgs.Stream"/> with a decorator.
		/// </summary>
		public static event EventHandler<StreamLifetimeEventArgs> StreamCreated;

		/// <summary>
		/// Occurs when any server is about to close a stream; the sender is the server.
		/// </summary>
		public static event EventHandler<StreamLifetimeEventArgs> StreamClosing;

		protected ScpiServer()
		{
		}

		/// <summary>
		/// True once the server has been disposed.
		/// </summary>
		public bool Disposed
		{
			get { return m_disposed; }
		}

		/// <summary>
		/// The streams being served, keyed by the stream the server created.
		/// </summary>
		internal Dictionary<ScpiStream, Thread> Streams
		{
			get { return m_streams; }
		}

		/// <summary>
		/// Raises <see cref="StreamCreated"/> and returns the stream to parse, which a handler may
		/// have replaced with a decorator.
		/// </summary>
		protected internal ScpiStream OnStreamCreated(StreamLifetimeEventArgs e)
		{
			EventHandler<StreamLifetimeEventArgs> handler = StreamCreated;
			if (handler != null)
			{
				handler(this, e);
			}
			return e.Stream;
		}

		/// <summary>
		/// Raises <see cref="StreamClosing"/>.
		/// </summary>
		protected internal void OnStreamClosing(StreamLifetimeEventArgs e)
		{
			EventHandler<StreamLifetimeEventArgs> handler = StreamClosing;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Starts a background thread that serves <paramref name="stream"/> until it ends, and
		/// returns at once.
		/// </summary>
		protected internal void CreateThreadNow(ScpiStream stream, string threadName, ScpiParser parser)
		{
			ScpiConnectionHandler handler = new ScpiConnectionHandler(parser, stream, this);
			Thread thread = new Thread(new ThreadStart(handler.HandleThread));
			thread.Name = threadName;
			thread.IsBackground = true;
			lock (this)
			{
				m_streams[stream] = thread;
			}
			thread.Start();
		}

		/// <summary>
		/// Stops serving <paramref name="stream"/>: its parsing ends and its thread closes it.
		/// Does not wait for the thread.
		/// </summary>
		protected internal void RemoveStream(ScpiStream stream)
		{
			lock (this)
			{
				if (m_streams.Remove(stream))
				{
					stream.TerminateParsing();
				}
			}
		}

		/// <summary>
		/// Forgets a stream whose thread has ended.
		/// </summary>
		internal void StreamEnded(ScpiStream stream)
		{
			lock (this)
			{
				m_streams.Remove(stream);
			}
		}

		/// <summary>
		/// Gives the text of a driver's open status.
		/// </summary>
		protected static string OpenStatusToString(int openStatus)
		{
			return LdsIoAdapter.OpenStatusToStringDefaults(openStatus);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Stops every stream, waits for its thread, which closes it, and refuses new ones.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			List<KeyValuePair<ScpiStream, Thread>> streams;
			lock (this)
			{
				if (m_disposed)
				{
					return;
				}
				m_disposed = true;
				streams = new List<KeyValuePair<ScpiStream, Thread>>(m_streams);
				m_streams.Clear();
			}
			foreach (KeyValuePair<ScpiStream, Thread> entry in streams)
			{
				try
				{
					entry.Key.TerminateParsing();
				}
				catch (ObjectDisposedException)
				{
					// The stream has closed already.
				}
			}
			foreach (KeyValuePair<ScpiStream, Thread> entry in streams)
			{
				if (entry.Value != Thread.CurrentThread)
				{
					entry.Value.Join();
				}
			}
		}
	}
}
