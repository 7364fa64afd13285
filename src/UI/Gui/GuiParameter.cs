using System;
using System.Collections;
using System.Globalization;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;
using RmStringManager = System.Resources.ResourceManager;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// Base class for GUI parameters.
	/// </summary>
	/// <remarks>
	/// <para>A Gui parameter is an object that synchrononously
	/// interfaces with an instrument via message communication.  It provides
	/// streaming of the parameter value data type to a string, as
	/// well as modifier enumeration support.</para>
	/// </remarks>
	public abstract class GuiParameter : IDisposable
	{
		private  UIAdapters.SimpleUIAdapter m_adapter;
		private  DataElement m_dataElement;
		private  SessionId m_sessionId;
		private  CultureInfo m_culture; 
		private  DisableGroup m_disableGroup;
		private  AsynchronousDisableGroupMember m_disableGroupMember;
		[NonSerialized]
		private EventHandler m_parameterChanged;
		private System.EventHandler<EnabledEventArgs> disableGroupMemberEventHandler;
		private System.EventHandler<EnabledEventArgs> disableGroupEventHandler;

		private bool m_disposed = false;

		/// <summary>
		/// Gets the UIAdapter used to convert the data element's value into other formats.
		/// </summary>
		/// <value>The UIAdapter where this object is created</value>
		/// <remarks>
		/// <para>
		/// Assumes ownership of the UIAdapter.  Adapter members should not be marked
		/// as private since this class serializes the GuiParameter.
		///</para>
		/// </remarks>
		internal UIAdapters.SimpleUIAdapter Adapter
		{
			get { return m_adapter; }
			set { m_adapter = value; }
		}
		/// <summary>
		/// Gets the data element associated with this Gui parameter
		/// </summary>
		/// <remarks>
		/// <para>
		/// The DataElement in a GuiParameter cannot be changed after construction.
		/// It represents either the current parameter value of this instrument or,
		/// for query-only data elements, the current value of instrument response data.
		/// </para>
		/// </remarks>
		public DataElement DataElement			{ get { return m_dataElement; } }
		/// <summary>
		/// Gets the SessionId used to access the instrument and inform
		/// instrumentation system about interactions with the instrument
		/// </summary>
		/// <remarks>
		/// <para>
		/// A SessionId is used to unify all requests for a particular instrument.  This
		/// prevents the instrument from being confused by multiple simultaneous or
		/// overlapping requests.
		/// </para>
		/// </remarks>
		public SessionId SessionId			    { get { return m_sessionId; } }
		/// <summary>
		/// Gets the culture used for this GUI Parameter's string representation
		/// </summary>
		/// <value>The culture information.</value>
		/// <remarks>
		/// <para>
		/// Access to Culture is protected since it is readOnly.
		/// It is protected, not private, so that derived classes can access it.
		/// </para>
		/// </remarks>        

	    protected CultureInfo Culture				{ get { return m_culture; } }
		/// <summary>
		/// A DisableGroup, if any, for this Gui Parameter
		/// </summary>
		/// <remarks>
		/// <para>
		/// A DisableGroup wraps a synchronous call to disable related DataElements when needed.  For example, when the
		/// noise bandwidth is set to Auto, the Noise Bandwidth RES BW field and the Noise Floor Extension will be
		/// unavailable (ie, disabled) and will not be able to change in the background.
		/// </para>
		/// </remarks> 
		public DisableGroup DisableGroup
		{
			get { return m_disableGroup; }
			internal set { m_disableGroup = value; }
		}
		/// <summary>
		/// The Asynchronous Disable Group, member, if any for this Gui Parameter
		/// </summary>
		/// <remarks>
		/// <para>
		/// The DisableGroupMember can disable a gui parameter by using its <c>IsEnabled</c> member function,
		/// </para>
		/// </remarks> 
		public AsynchronousDisableGroupMember DisableGroupMember
		{
			get { return m_disableGroupMember; }
			internal set { m_disableGroupMember = value; }
		}
		/// <summary>
		/// Event fired when parameter is changed.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This event is fired when the data element associated with this GuiParameter changes, and also
		/// when the members of an enable group change.
		/// </para>
		/// </remarks>
		public event System.EventHandler ParameterChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add        { m_parameterChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove    { m_parameterChanged -= value; }
		}

		/// <summary>
		/// Notify Change&#160;Listeners
		/// </summary>
		protected void OnParameterChanged()
		{
			if (m_parameterChanged != null)
			{
				m_parameterChanged(this, EventArgs.Empty);
			}
		}

		static private bool m_checkForUndisposedParameters = true;
		/// <summary>
		/// Global flag that controls whether a GuiParameter that was not properly disposed is reported when it is finalized.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Currently, this check is made when an undisposed parameter is finalized.  This is not guaranteed to
		/// be deterministic - in some cases the GC may take a while to get around to finalizing.  Still,
		/// it's a good idea to call Dispose manually and use using statements whenever creating a GuiParameter.
		/// You can disable this check through this property.
		/// </para>
		/// </remarks>
		public static bool CheckForUndisposedParameters
		{
			get
			{
				return m_checkForUndisposedParameters;
			}
			set
			{
				m_checkForUndisposedParameters = value;
			}
		}


		/// <summary>
		/// Construction fails fast on a missing data element or session, and Dispose runs first so
		/// no partial registration is left behind; at that point no handlers are attached yet, and
		/// RemoveEventHandlers skips the null fields.
		/// </summary>
		internal GuiParameter(DataElement dataElement, SessionId sessionId, DisableGroup disableGroup, AsynchronousDisableGroupMember disableGroupMember)
		{
			if (dataElement == null)
			{
				Dispose();
				throw new ArgumentNullException("dataElement");
			}
			if (sessionId == null)
			{
				Dispose();
				throw new ArgumentNullException("sessionId");
			}
			m_dataElement = dataElement;
			// The invalidation subscription is what turns a data element change into
			// ParameterChanged; it is undone in RemoveEventHandlers with an equal delegate on the
			// same target and method.
			m_dataElement.Invalidated += new EventHandler(dataElement_Invalidated);
			if (disableGroupMember != null)
			{
				m_disableGroupMember = disableGroupMember;
				// The handler delegate is kept in a field so the exact instance can be
				// unsubscribed later, and its non-null state tells RemoveEventHandlers that a
				// subscription exists.
				this.disableGroupMemberEventHandler = new EventHandler<EnabledEventArgs>(this.disableGroupMember_EnabledChanged);
				disableGroupMember.EnabledChanged += this.disableGroupMemberEventHandler;
			}
			if (disableGroup != null)
			{
				m_disableGroup = disableGroup;
				// The group and the member route through the same handler, so either change raises
				// ParameterChanged with EventArgs.Empty.
				this.disableGroupEventHandler = new EventHandler<EnabledEventArgs>(this.disableGroupMember_EnabledChanged);
				disableGroup.DisabledChanged += this.disableGroupEventHandler;
			}
			m_sessionId = sessionId;

			// Register the parameter with the status system of a Gui session; it is removed again when disposed.
			GuiSessionId sid = m_sessionId as GuiSessionId;

			if (sid != null)
			{
				// Only the first parameter created for a data element is registered; a second one
				// for the same element is not added, yet disposing either removes the entry by
				// key.
				if (!sid.StatusSystem.GuiParameters.ContainsKey(dataElement))
				{
					sid.StatusSystem.GuiParameters.Add(dataElement, this);
				}
			}
			// The culture is captured once at construction, so later changes to the thread's UI
			// culture do not affect this parameter's parsing or formatting.
			m_culture = CultureInfo.CurrentUICulture;
		}

		private void disableGroupMember_EnabledChanged(object sender, EnabledEventArgs e)
		{
			this.OnParameterChanged();
		}

		internal void dataElement_Invalidated(object sender, EventArgs e)
		{
			this.OnParameterChanged();
		}
		/// <summary>
		/// Makes it possible to remove event handlers.
		/// </summary>
		internal virtual void RemoveEventHandlers()
		{
			if (m_dataElement != null)
			{
				// A new delegate built from the same instance method compares equal to the one
				// added in the constructor, so this removes that subscription.
				m_dataElement.Invalidated -= new EventHandler(dataElement_Invalidated);
			}
			if (this.disableGroupEventHandler != null)
			{
				m_disableGroup.DisabledChanged -= this.disableGroupEventHandler;
			}
			if (this.disableGroupMemberEventHandler != null)
			{
				m_disableGroupMember.EnabledChanged -= this.disableGroupMemberEventHandler;
			}
		}

		/// <summary>
		/// Converts a string (e.g. user input in a text box) into a ParameterValueSetRequest
		/// </summary>
		/// <param name="s">A String</param>
		/// <param name="continueOnFail">continue on a fail</param>
		/// <returns>The ParameterValueSetRequest</returns>
		/// <remarks>
		/// <para>This function can be used to combine a GuiParameter with the actions found in actions.cs</para>
		/// </remarks>
		public virtual ParameterValueSetRequest CreateValueSetRequest(string s, bool continueOnFail)
		{
			CheckDisposed();
			// Parsing may return null when the adapter rejects the text; the request is still
			// built with that null value.
			object o = this.ParseStringInternal(s);
			ParameterValueSetRequest pvsr = new ParameterValueSetRequest(m_dataElement, o, continueOnFail);
			return pvsr;
		}

		/// <summary>
		/// Creates a request for the default value of the data element
		/// </summary>
		/// <returns></returns>
		public ResponseRequest CreateDefRequest()
		{
			this.CheckDisposed();
			return new DefValueResponseRequest(this.DataElement);
		}
		/// <summary>
		/// Creates a request which resets the element to its default value
		/// </summary>
		/// <returns></returns>
		public ParameterSetToDefRequest CreateSetToDefRequest()
		{
			CheckDisposed();
			return new ParameterSetToDefRequest(this.DataElement, true);
		}

		#region For CSIT

		internal virtual object ParseStringInternal(string s)
		{
			CheckDisposed();
			// Leading and trailing white space is dropped before the text is encoded as UTF-16 and
			// read back through the adapter.
			s = s.Trim();
			using (MemoryStream ms = new MemoryStream(UnicodeEncoding.Unicode.GetBytes(s)))
			{
			 	using (CdfReader reader = new CdfReader(ms, UnicodeEncoding.Unicode))
			 	{
			 	    Hashtable ht = new Hashtable();
                    try
			 	    {
                        // The adapter fills the hashtable keyed by data element; the value for
                        // this parameter's element is picked out afterwards.
                        m_adapter.ReadValue(reader, ht);
			 	    }
                    catch (InstrumentException iex)
			 	    {
                        // An instrument error is reported through the session rather than thrown,
                        // and the caller sees null instead of a value.
                        m_sessionId.Publish(iex);
			 	        return null;
			 	    }
			 	    return ht[m_adapter.DataElement];
			 	}
			}
			
		}
		#region For orci low level tests
		/// <summary>
		/// Creates a query, with the purpose of retrieving a correctly formatted value for this parameter
		/// This is useful for getting a value, or, performing a DNR action for the application
		/// </summary>
		/// <returns></returns>
		public ValueResponseRequest CreateValueResponseRequest()
		{
			CheckDisposed();
			return new ValueResponseRequest(m_dataElement);
		}
		#endregion
		/// <summary>
		/// Converts a ResponseRequest into a string.
		/// </summary>
		/// <param name="request">A ResponseRequest, with non-null,non-error-returning response data</param>
		/// <returns>The response as a string</returns>
		/// <remarks>Arguments may not be null.  May not use a request created for another parameter</remarks>
		public virtual string FormatResponse(ResponseRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			// Reference comparison: the request must carry this exact data element instance, not
			// an equal one.
			if(request.DataElement != m_dataElement)
			{
				throw new ArgumentException("The data element that was used in the request must be the same as the data element specified in the parameter");
			}
			if (request.Response == null)
			{
				throw new ArgumentException("There is no response data, perhaps the action has not been executed or it returned false.");
			}
			
			// The adapter's default format string is used, so the output matches what the adapter
			// produced for this parameter.
			return FormatResponseInternal(request.Response, m_adapter.DefaultFormat);
		}
		internal virtual string FormatResponseInternal(object o, string formatString)
		{
			CheckDisposed();
			return m_adapter.ConvertAndFormat(formatString, o, m_adapter.FormatProvider);
		}
		#endregion
		// Dispose stuff
		/// <summary>
		/// Determines whether the GuiParameter is in a Disposed state, and throws an Exception if it is.
		/// </summary>
		/// <remarks>
		///  Call only in members that are called by the user.  If there is a field hook method or subscribed event,
		///  do not call.
		/// </remarks>
		protected void CheckDisposed()
		{
			if (m_disposed)
			{
				// ToString() supplies the object name for the exception, which is the type name
				// unless a derived class overrides it.
				throw new ObjectDisposedException(ToString(), "The GuiParameter has already been Disposed of");
			}
		}
		/// <summary>
		/// Releases resources used by the GuiParameter.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);		
			GC.SuppressFinalize(this);
		}	

		/// <summary>
		/// Derived-able member for specific cleanup/resource release.
		/// </summary>
		/// <param name="disposing"></param>
		/// <remarks>An overridable member that allows for derived classes to clean up/release resources
		/// using the Dispose pattern.  An override should always call this parent method (call after
		/// their cleanup/release.  This method will prevent double disposal from user code.
		/// </remarks>
		protected virtual void Dispose(bool disposing)
		{
			// Event handlers and the status registry entry are managed objects, so they are only
			// touched on the Dispose path, not from the finalizer.
			if (disposing)
			{
				RemoveEventHandlers();
				GuiSessionId sid = m_sessionId as GuiSessionId;
				if (sid != null)
				{
					sid.StatusSystem.GuiParameters.Remove(m_dataElement);
				}

			}
			// The flag is set in both paths, so any later user-facing member call throws
			// ObjectDisposedException.
			m_disposed = true;
		}
		/// <summary>
		/// A failsafe to make sure resources are properly cleaned up.
		/// </summary>
		/// <remarks>
		/// <para>A destructor that ensures resources are properly freed when GC cleans up this type.
		/// This acts as a safety precaution for when users fail to follow the Dispose pattern.
		/// </para>
		/// </remarks>
		[SuppressMessage("Microsoft.Usage", "CA2215:DisposeMethodsShouldCallBaseClassDispose")]
		~GuiParameter()
		{
			// Runs only when Dispose was never called, because Dispose suppresses finalization.
			Dispose(false);
			if (m_checkForUndisposedParameters)
			{
				// The message is built but not delivered anywhere, because there is no central receiver.
				new Exception("A " + this.GetType() + " wasn't Disposed of properly. Please use a \"using\" statement or call Dispose manually when using GuiParameters");
			}

		}
	}
}
