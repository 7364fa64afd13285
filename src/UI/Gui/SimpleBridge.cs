using System;
using System.Windows.Forms;

using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// 
	/// </summary>
	public class SimpleBridge : IDisposable
	{
		/// <summary>
		/// Set by Init; stays null when Init returns early on a null parameter, so the handlers and
		/// UpdateControl assume Init completed.
		/// </summary>
		GuiParameter m_parameter;
		Control m_control;
		CommandUIAction m_commandUIAction;
		QueryUIAction m_queryUIAction;
		ResponseRequest valueRequest;
		ResponseRequest[] responseRequests;
		EventHandler paramEventHandler;
		System.ComponentModel.CancelEventHandler validatingEventHandler;
		EventHandler validatedEventHandler;
		/// <summary>
		/// True only while Control_Validating sends the entered text, so the ParameterChanged it
		/// raises does not query the device and overwrite the text.
		/// </summary>
		bool executing;

		internal GuiParameter Parameter
		{
			get { return m_parameter; }
		}

		internal Control GuiControl
		{
			get { return m_control; }
		}

		internal CommandUIAction CommandAction
		{
			get { return m_commandUIAction; }
		}

		bool m_trimSpaces = true;
		/// <summary>
		/// If set to true, spaces at the beginning and end of the string will be ignored when sending to device.  This option
		/// is true by default and preserves the behavior of SMARTs 3.
		/// </summary>
		public bool TrimSpaces
		{
			get { return m_trimSpaces; }
			set { m_trimSpaces = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public SimpleBridge()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="control"></param>
		/// <param name="commandUIAction"></param>
		/// <param name="queryUIAction"></param>
		public SimpleBridge(GuiParameter parameter, Control control,
			CommandUIAction commandUIAction, QueryUIAction queryUIAction)
		{
			Init(parameter, control, commandUIAction, queryUIAction);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="control"></param>
		/// <param name="commandUIAction"></param>
		/// <param name="queryUIAction"></param>
		public void Init(GuiParameter parameter, Control control,
			CommandUIAction commandUIAction, QueryUIAction queryUIAction)
		{
			// Detaches handlers from any earlier parameter and control first, so calling Init
			// again on one bridge does not leave old subscriptions firing.
			RemoveEventHandlers();
			// A null parameter leaves the bridge unbound and without handlers.
			if (parameter == null)
				return;
			m_parameter = parameter;
			m_control = control;

			// Initialize our action properties.  We must have a non-null
			// command UI action: if one is not passed, we'll initialze it to
			// the empty action.  For the query UI action, we'll create one that
			// just queries for the value of this parameter and doesn't update
			// the display in any other way.
			if (commandUIAction != null)
				m_commandUIAction = commandUIAction;
			else
				m_commandUIAction = CommandUIAction.Empty;

			if (queryUIAction != null)
				m_queryUIAction = queryUIAction;
			else
			{
				// Default query action reads back only this parameter's own data element.
				DataElement[] dataElements = new DataElement[] { m_parameter.DataElement };
				m_queryUIAction = new QueryUIAction(null, null, dataElements);
			}

			// Enable / disable groups
			if (parameter.DisableGroup != null)
			{
				DisableGroupBridge dgb = new DisableGroupBridge(control, parameter.DisableGroup);
				if (dgb == null) return;
			}

			if (parameter.DisableGroupMember != null)
			{
				DisableGroupMemberBridge dgmb = new DisableGroupMemberBridge(control, parameter.DisableGroupMember);
				if (dgmb == null) return;
			}

			// The value request is shared by querying, validating and formatting: FormatResponse
			// reads the response that the last Execute stored in it.
			valueRequest = m_parameter.CreateValueResponseRequest();

			responseRequests = new ResponseRequest[] { valueRequest };
			// Fills the control from the device before any handler is attached, so this first
			// update cannot trigger a send.
			QueryAndUpdateControl();

			// This handler is never stored or removed; it only detaches the other handlers once
			// the control is gone.
			m_control.Disposed += new EventHandler(Control_Disposed);

			paramEventHandler = new EventHandler(Parameter_ParameterChangedEvent);
			m_parameter.ParameterChanged += paramEventHandler;

			#region new stuff
			// Sync events
			validatingEventHandler = new System.ComponentModel.CancelEventHandler(Control_Validating);
			m_control.Validating += validatingEventHandler;
			#endregion new stuff

			validatedEventHandler = new EventHandler(Control_Validated);
			m_control.Validated += validatedEventHandler;
		}

		void Control_Disposed(object sender, EventArgs e)
		{
			this.RemoveEventHandlers();
		}

		internal virtual void RemoveEventHandlers()
		{
			if (this.m_parameter != null)
			{
				m_parameter.ParameterChanged -= paramEventHandler;
			}
			if (m_control != null)
			{
				m_control.Validating -= validatingEventHandler;
				m_control.Validated -= validatedEventHandler;
			}
		}

		/// <summary>
		/// Runs on the finalizer thread and touches the parameter and control events there;
		/// deterministic cleanup is through Dispose or the control's Disposed event.
		/// </summary>
		~SimpleBridge()
		{
			RemoveEventHandlers();
		}

		/// <summary>
		/// Sends the control's text when focus leaves it; a failed command sets e.Cancel, which
		/// keeps focus in the control so the value can be corrected.
		/// </summary>
		void Control_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			executing = true;
			ParameterSetRequest parameterSetRequest = m_parameter.CreateValueSetRequest(m_control.Text, true);
			// The value request is passed along so the device's accepted value is read back in the
			// same execution.
			bool cancel = !m_commandUIAction.Execute(m_parameter.SessionId, new ParameterSetRequest[] { parameterSetRequest }, responseRequests);
			e.Cancel = cancel;
			executing = false;
		}

		void Control_Validated(object sender, EventArgs e)
		{
			// Shows the value the device reported after the set, which may differ from what was
			// typed (for example after rounding or clamping).
			UpdateControl();
		}

		void Parameter_ParameterChangedEvent(object sender, EventArgs e)
		{
			if (!executing)
				QueryAndUpdateControl();
		}

		void QueryAndUpdateControl()
		{
			// Query only, with no set requests; on failure the control keeps its current text.
			bool success = m_queryUIAction.Execute(m_parameter.SessionId, new ParameterSetRequest[] { }, responseRequests);
			if(success)
				UpdateControl();
		}

		private delegate void UpdateControlDelegate();
		void UpdateControl()
		{
			// ParameterChanged may be raised off the UI thread; the update is marshalled back with
			// a blocking Invoke.
			if (m_control.InvokeRequired)
			{
				m_control.Invoke(new UpdateControlDelegate(UpdateControl));
				return;
			}

			string text = this.m_parameter.FormatResponse(valueRequest);
			// With trimming, a response such as " 10 " appears in the control as "10".
			if( m_trimSpaces )
				text = text.Trim();
			m_control.Text = text;
		}

		/// <summary>
		/// Call this method before throwing away this object.  It ensures that you won't have any leaks!
		/// </summary>
		public void Dispose()
		{
			this.RemoveEventHandlers();
		}
	}
}
