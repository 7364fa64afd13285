using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>Represents a UI status system.  This status system should be handed to the application
	/// <see cref='GuiErrorQueue'/> and optionally other consumers.</summary>
	public class GuiStatusSystem : StatusSystem
	{
		private GuiErrorQueueCollection m_guiErrorQueues;
		private SessionId m_sessionId;
		/// <summary>
		/// This map is static, so bit actions defined through any instance apply to every
		/// GuiStatusSystem in the process.
		/// </summary>
		private static Hashtable m_bitActionEnums = new Hashtable();
		/// <summary>Constructs a new <see cref='GuiStatusSystem'/> with one default <see cref='GuiErrorQueue'/></summary>
		public GuiStatusSystem()
			: this(new GuiErrorQueue())
		{
		}
		private Dictionary<DataElement, GuiParameter> m_guiParameters = new Dictionary<DataElement, GuiParameter>();
		/// <summary>Constructs a new <see cref='GuiStatusSystem'/> with one explicit <see cref='GuiErrorQueue'/>.</summary>
		public GuiStatusSystem(GuiErrorQueue guiQueue)
		{
			// The collection always starts with exactly the one queue supplied, which may be null
			// if the caller passes null.
			m_guiErrorQueues = new GuiErrorQueueCollection();
			m_guiErrorQueues.Add(guiQueue);
		}

		/// <summary>Adds a <see cref='GuiErrorQueue'/> to this instance.</summary>
		/// <param name='guiQueue'>A GUI error queue.</param>
		public void AddGuiErrorQueue(GuiErrorQueue guiQueue)
		{
			m_guiErrorQueues.Add(guiQueue);
		}

		/// <summary>Removes a <see cref='GuiErrorQueue'/> from this instance.  If the queue did not exist,
		/// the operatio has no effect.</summary>
		/// <param name='guiQueue'>A GUI error queue.</param>
		public void RemoveGuiErrorQueue(GuiErrorQueue guiQueue)
		{
			m_guiErrorQueues.Remove(guiQueue);
		}

		/// <summary>Gets a collection of the GUI error queues that are sharing this instance.</summary>
		public GuiErrorQueueCollection GuiErrorQueues
		{
			get
			{
				return m_guiErrorQueues;
			}
		}

		/// <summary>Sets the global <see cref='SessionId'/> to use for this instance.  It is not valid to call this method if a previous session is currently set
		/// (ie. <see cref='RemoveSessionId'/> has not been called)</summary>
		/// <param name='sessionId'>A SessionId instance.</param>
		public void AddSessionId(SessionId sessionId)
		{
			InternalAddSessionId(sessionId);
		}

		/// <summary>
		/// Overwrites any previous session without checking it.
		/// </summary>
		internal override void InternalAddSessionId(SessionId sessionId)
		{
			m_sessionId = sessionId;
		}

		/// <summary>Unsets the global <see cref='SessionId'/> that was previously set by <see cref='AddSessionId'/>.  If the parameter does
		/// not match the currently registered <see cref='SessionId'/>, this method has no effect.</summary>
		/// <param name='sessionId'>A session to unregister.</param>
		public void RemoveSessionId(SessionId sessionId)
		{
			InternalRemoveSessionId(sessionId);
		}

		/// <summary>
		/// The session is cleared only when the argument matches by ==. Removing any other session
		/// leaves the registration unchanged.
		/// </summary>
		internal override void InternalRemoveSessionId(SessionId sessionId)
		{
			if (m_sessionId == sessionId)
			{
				m_sessionId = null;
			}
		}

		internal Dictionary<DataElement, GuiParameter> GuiParameters
		{
			get
			{
				return m_guiParameters;
			}
			set
			{
				m_guiParameters = value;
			}
		}
		/// <summary>
		/// A null sessionId is always accepted. Any other sessionId must be the one registered
		/// through AddSessionId, otherwise this throws before anything is queued or published.
		/// </summary>
		internal override void Enqueue(StatusQueueItem errorInformation, SessionId sessionId)
		{
			if (sessionId != null && sessionId != m_sessionId)
			{
				throw new ArgumentException("Not the registered sessionId for this status system.");
			}
			// An item reaches the GUI queues when it is queueable or has no bit action. A
			// registered bit action is always published as well, so one item can do both.
			bool isBitAction = IsRegisteredBitAction(errorInformation.StatusNumber);
			if (errorInformation.IsQueueable || !isBitAction)
			{
				errorInformation.Validate();
				errorInformation.SessionId = sessionId;
				// Tag and FormattingArguments are matched by index. Each non-null argument whose
				// data element has a known GuiParameter is replaced in place by that parameter's
				// default-format text, so the item is changed for every queue that receives it.
				DataElement[] dataElements = errorInformation.Tag as DataElement[];
				if (dataElements != null && errorInformation.FormattingArguments != null)
				{
					for (int i = 0; i < dataElements.Length; ++i)
					{
						GuiParameter guiParameter;
						// Indexes beyond FormattingArguments are skipped, so a longer Tag array
						// does not throw.
						if (dataElements[i] != null && i < errorInformation.FormattingArguments.Length && m_guiParameters.TryGetValue(dataElements[i], out guiParameter))
						{
							if (errorInformation.FormattingArguments[i] != null)
							{
								errorInformation.FormattingArguments[i] = guiParameter.FormatResponseInternal(errorInformation.FormattingArguments[i], guiParameter.Adapter.DefaultFormat).Trim();
							}
						}
					}
				}
				foreach (GuiErrorQueue guiErrorQueue in m_guiErrorQueues)
				{
					guiErrorQueue.Enqueue(errorInformation);
				}
			}
			if (isBitAction)
			{
				// The hashtable lookup is cast to BitAction. This only succeeds because
				// isBitAction proved the key is present.
				OnBitPublished(this, new BitPublishedEventArgs(errorInformation.StatusNumber, (BitAction)m_bitActionEnums[errorInformation.StatusNumber], errorInformation.Tag));
			}
		}
		/// <summary>Clears the status associated with this instance.</summary>
		public void ClearStatus()
		{
			// Only the GUI queues are cleared. Bit actions and the registered session are
			// untouched.
			foreach (GuiErrorQueue q in m_guiErrorQueues)
			{
				q.Clear();
			}
		}

		private EventHandler<BitPublishedEventArgs> m_bitPublished;
		/// <summary>Raised when something has caused a STB bit to be published.</summary>
		public event EventHandler<BitPublishedEventArgs> BitPublished
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_bitPublished += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_bitPublished -= value;
			}
		}
		private void OnBitPublished(object sender, BitPublishedEventArgs e)
		{
			EventHandler<BitPublishedEventArgs> ev = m_bitPublished;
			if (ev != null)
			{
				ev(sender, e);
			}
		}

		private bool IsRegisteredBitAction(Enum e)
		{
			return m_bitActionEnums.Contains(e);
		}

		/// <summary>Defines a bit action for the specified status message.</summary>
		/// <param name='instrumentStatusNumber'>A global status message identifier.  This value is used when calling <see cref='Enqueue'/>.</param>
		/// <param name='bitAction'>The action to take when status that is specified is entered via <see cref='Enqueue'/>.</param>
		public void DefineBitAction(Enum instrumentStatusNumber, BitAction bitAction)
		{
			InternalDefineBitAction(instrumentStatusNumber, bitAction);
		}

		/// <summary>
		/// Registers a bit action for a status number. A null status number throws before the
		/// shared map is touched.
		/// </summary>
		internal static void InternalDefineBitAction(Enum instrumentStatusNumber, BitAction bitAction)
		{
			if (instrumentStatusNumber == null)
			{
				throw new ArgumentNullException("instrumentStatusNumber");
			}
			// Hashtable.Add throws ArgumentException if the same status number is defined twice. A
			// bit action cannot be redefined.
			m_bitActionEnums.Add(instrumentStatusNumber, bitAction);
		}

		/// <summary>This method is used to publish a GUI status message that need to be cross threaded to the owner sessionId.
		/// This method should be used very scarcely in situations where another thread then the UI thread needs to publish GUI
		/// status.  This method is not meant to be used by C#/VB.Net clients, but instead by ActiveX control hosts (ie. Visual C++)
		/// that do not provide explicit synchronization control delegate calling code (followed by a manually executed call to
		/// GuiStatusSystem.Enqueue.</summary>
		/// <param name='eventArgs'>The QueueChangedEventArgs that was provided in the StatusPublished handler that you need to cross publish.</param>
		/// <param name='sessionId'>The SessionId instance that would end up handling the published event for the GUI.  This parameter is generally obtained through the static StatusHelpers.GetSessionId method, but may be null in the basic OCX AddGuiErrorQueue scenario.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void CrossPublish(QueueChangedEventArgs eventArgs, SessionId sessionId)
		{
			// Both arguments are required even though the summary mentions a null session. A null
			// session throws here.
			if (sessionId == null)
			{
				throw new ArgumentNullException("sessionId");
			}
			if (eventArgs == null)
			{
				throw new ArgumentNullException("eventArgs");
			}
			sessionId.CrossPublish(eventArgs.QueueItem);
		}

		/// <summary>This method should not be used externally on a stock Agilent.Cdf.Api.dll library.  This method is only
		/// for private use for certain specialty internal tools (ie. GUI lookup tool)</summary>
		/// <param name='statusNumber'>Status number to lookup in the resource table.</param>
		/// <param name='cultureInfo'>CultureInfo instance of culture to get the status number for.  Future versions will probably support this directly on Get*, so you should pass null.</param>
		/// <returns>The appropriate localized status number, on failure a string formatted to be both useful and compiler safe.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static string LookupStatusMessage(Enum statusNumber, CultureInfo cultureInfo)
		{
			// The true flag asks for a fallback string when no localized resource exists, rather
			// than an exception.
			StatusSystem.ResourceId ri = new StatusSystem.ResourceId(statusNumber);
			return ri.GetString(cultureInfo, true);
		}
	}
}
