using System;
using Agilent.Cdf.Api.UI;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// Identifies the client (a SCPI connection, a GUI) a request comes from, and carries what is
	/// published to it to its status system. A <see cref="Concrete"/> session owns the link to its
	/// status system; a <see cref="Decorator"/> wraps another session and hands everything on to it.
	/// </summary>
	public abstract class SessionId : IDisposable
	{
		private static SessionId s_discardSessionId = new DiscardingSessionId();
		private static SessionId s_fatalConstraintSessionId = new FatalSessionId();

		/// <summary>
		/// A session that drops whatever is published to it.
		/// </summary>
		public static SessionId DiscardSessionId
		{
			get { return s_discardSessionId; }
		}

		/// <summary>
		/// A session that turns whatever is published to it into a <see cref="ConstraintException"/>:
		/// constraints checked against it cannot be recovered from.
		/// </summary>
		public static SessionId FatalConstraintSessionId
		{
			get { return s_fatalConstraintSessionId; }
		}

		/// <summary>
		/// Gets the session at the bottom of any decoration; it keys per-session state.
		/// </summary>
		public abstract SessionId BaseSessionId { get; }

		/// <summary>
		/// Gets the session this one decorates, or this session when it decorates nothing.
		/// </summary>
		public virtual SessionId DecoratedSessionId
		{
			get { return this; }
		}

		/// <summary>
		/// Gets the kind of client of the session.
		/// </summary>
		public abstract SessionType SessionType { get; }

		/// <summary>
		/// Hands a published item on to where this session keeps it.
		/// </summary>
		internal abstract void DoPublish(StatusQueueItem item);

		/// <summary>
		/// Publishes an item from another thread than the one that owns the session.
		/// </summary>
		internal void CrossPublish(StatusQueueItem item)
		{
			DoPublish(item);
		}

		/// <summary>
		/// Publishes the status of an instrument exception.
		/// </summary>
		public void Publish(InstrumentException exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			DoPublish(exception.StatusQueueItem);
		}

		/// <summary>
		/// Publishes a status with its standard message.
		/// </summary>
		public void Publish(StatusSeverity severity, Enum statusId)
		{
			DoPublish(new StatusQueueItem(severity, statusId));
		}

		/// <summary>
		/// Publishes a status with a custom message formatted with the arguments.
		/// </summary>
		public void Publish(StatusSeverity severity, Enum statusId, Enum customMessageId, params object[] arguments)
		{
			DoPublish(new StatusQueueItem(severity, statusId, customMessageId, arguments));
		}

		/// <summary>
		/// Publishes a status with a custom message; tag holds the data element of each argument, so a GUI
		/// can format the argument as that element shows its values.
		/// </summary>
		public void Publish(object[] tag, StatusSeverity severity, Enum statusId, Enum customMessageId, params object[] arguments)
		{
			DoPublish(new StatusQueueItem(tag, severity, statusId, new StatusSystem.ResourceId(customMessageId), arguments));
		}

		/// <summary>
		/// Ends the session.
		/// </summary>
		public virtual void Close()
		{
		}

		/// <summary>
		/// Ends the session.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// A session that belongs to a client and publishes to its status system.
		/// </summary>
		public abstract class Concrete : SessionId
		{
			private string m_name;
			private SessionType m_sessionType;
			private StatusSystem m_statusSystem;

			/// <summary>
			/// Creates the session; the status system's owner registers it there.
			/// </summary>
			protected Concrete(string name, SessionType sessionType, StatusSystem statusSystem)
			{
				m_name = name;
				m_sessionType = sessionType;
				m_statusSystem = statusSystem;
			}

			/// <summary>
			/// Gets or sets the status system the session publishes to.
			/// </summary>
			public StatusSystem StatusSystem
			{
				get { return m_statusSystem; }
				set { m_statusSystem = value; }
			}

			/// <inheritdoc/>
			public override SessionId BaseSessionId
			{
				get { return this; }
			}

			/// <inheritdoc/>
			public override SessionType SessionType
			{
				get { return m_sessionType; }
			}

			/// <summary>
			/// Publishes the item to this session's queue of its status system.
			/// </summary>
			internal override void DoPublish(StatusQueueItem item)
			{
				if (m_statusSystem == null)
				{
					throw new ObjectDisposedException(m_name);
				}
				item.SessionId = this;
				m_statusSystem.Publish(item, this);
			}

			/// <summary>
			/// The name of the session.
			/// </summary>
			public override string ToString()
			{
				return m_name;
			}
		}

		/// <summary>
		/// A session that wraps another one and hands everything on to it.
		/// </summary>
		public abstract class Decorator : SessionId
		{
			private SessionId m_decorated;

			/// <summary>
			/// Creates a decorator of the session.
			/// </summary>
			protected Decorator(SessionId decorated)
			{
				if (decorated == null)
				{
					throw new ArgumentNullException("decorated");
				}
				m_decorated = decorated;
			}

			/// <inheritdoc/>
			public override SessionId BaseSessionId
			{
				get { return m_decorated.BaseSessionId; }
			}

			/// <inheritdoc/>
			public override SessionId DecoratedSessionId
			{
				get { return m_decorated; }
			}

			/// <inheritdoc/>
			public override SessionType SessionType
			{
				get { return m_decorated.SessionType; }
			}

			/// <summary>
			/// Hands the item on to the decorated session.
			/// </summary>
			internal override void DoPublish(StatusQueueItem item)
			{
				m_decorated.DoPublish(item);
			}

			/// <summary>
			/// The name of the decorated session.
			/// </summary>
			public override string ToString()
			{
				return m_decorated.ToString();
			}
		}

		/// <summary>
		/// The session behind <see cref="DiscardSessionId"/>.
		/// </summary>
		private sealed class DiscardingSessionId : SessionId
		{
			public override SessionId BaseSessionId
			{
				get { return this; }
			}

			public override SessionType SessionType
			{
				get { return SessionType.Internal; }
			}

			internal override void DoPublish(StatusQueueItem item)
			{
			}

			public override string ToString()
			{
				return "Discard";
			}
		}

		/// <summary>
		/// The session behind <see cref="FatalConstraintSessionId"/>.
		/// </summary>
		private sealed class FatalSessionId : SessionId
		{
			public override SessionId BaseSessionId
			{
				get { return this; }
			}

			public override SessionType SessionType
			{
				get { return SessionType.Internal; }
			}

			internal override void DoPublish(StatusQueueItem item)
			{
				throw new ConstraintException(item);
			}

			public override string ToString()
			{
				return "FatalConstraint";
			}
		}
	}
}
