/*
 * Exposes a GuiParameter's data element as a property descriptor. The constructor fetches the
 * default value by running a default-value request through the empty query action, and then Init
 * stores the parameter, actions and value request. Init also subscribes to change and disable
 * events: a parameter change sets the dirty flag, and enable or disable changes set the read-only
 * flag. Subclasses supply GetValue and SetValue. ResetValue and ShouldSerializeValue both compare
 * against or reuse the stored default.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI.UIAdapters;
using Agilent.Cdf.Api.UI;

namespace Agilent.Cdf.Api.UI.Gui
{
	public abstract class FeaturePropertyDescriptor : PropertyDescriptor
	{

		private string m_category;
		private DataElement m_dataElement;
		private CommandUIAction m_commandUIAction;
		private QueryUIAction m_queryUIAction;
		private string m_description;
		private GuiParameter m_parameter;
		private UIAdapters.ResponseRequest m_valueRequest;
		private UIAdapters.ResponseRequest[] m_responseRequests;
		private object m_lastValue;
		private bool m_readOnly = false;
		private object m_defaultValue;
		// used by serializer to cast to the right type
		private Type m_type;

		/// <summary>
		/// Null actions are replaced by the Empty instances, so the CommandUIAction and
		/// QueryUIAction properties never return null.
		/// </summary>
		private void Init(string category, string description, GuiParameter parameter, CommandUIAction commandUIAction, QueryUIAction queryUIAction)
		{
			m_category = category;
			m_description = description;
			m_dataElement = parameter.DataElement;
			m_parameter = parameter;
		    if (commandUIAction != null)
		    {
                m_commandUIAction = commandUIAction;
            }
            else
		    {
		        m_commandUIAction = CommandUIAction.Empty;
		    }
            if (queryUIAction != null)
            {
                m_queryUIAction = queryUIAction;
            }
            else
            {
                m_queryUIAction = QueryUIAction.Empty;
            }
            m_valueRequest = parameter.CreateValueResponseRequest();
			// The response array holds just the value request and is handed out through
			// ResponseRequests.
			m_responseRequests = new UIAdapters.ResponseRequest[] { m_valueRequest };
			// Add changelisteners to mark the property as dirty
			parameter.ParameterChanged += new EventHandler(ParameterChangedEvent);
			// DisableGroup and DisableGroupMember read through m_parameter, so the assignment
			// above must come first. When both exist, the member is assigned last and decides the
			// initial read-only state; after that, whichever event fires last decides.
			if (DisableGroup != null)
			{
				DisableGroup.DisabledChanged += new EventHandler<EnabledEventArgs>(DisabledChanged);
				m_readOnly = DisableGroup.Disabled;
			}
			if (DisableGroupMember != null)
			{
				DisableGroupMember.EnabledChanged += new EventHandler<EnabledEventArgs>(DisabledChanged);
				m_readOnly = !DisableGroupMember.IsEnabled();
			}
		}

		/// <summary>
		/// Starts true so the first read is treated as stale. ParameterChangedEvent sets it again,
		/// and only the IsDirty setter clears it.
		/// </summary>
		private bool m_dirty = true;
	    public abstract override void SetValue(object component, object value);
        public abstract override object GetValue(object component);

		protected FeaturePropertyDescriptor (string name, string category, string description, GuiParameter parameter, CommandUIAction commandUIAction, QueryUIAction queryUIAction, Type type, Attribute[] attrs) : base(name, attrs)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException("parameter");
			}
			// next couple lines get the default value
			m_type = type;
			// If Execute returns false, m_defaultValue stays null. ShouldSerializeValue then
			// always returns false, and ResetValue passes null to SetValue.
			ResponseRequest req = parameter.CreateDefRequest();
			bool val = QueryUIAction.Empty.Execute(parameter.SessionId, new ResponseRequest[] { req });
			if (val)
			{
				// handle the string specially
				if (m_type == typeof(string))
				{
					// String properties keep the parameter's formatted, trimmed text; other types
					// keep the raw response object.
					m_defaultValue = parameter.FormatResponse(req).Trim();
				}
				else
				{
					m_defaultValue = req.Response;
				}
			}
			Init(category, description, parameter, commandUIAction, queryUIAction);
		}
		protected override void OnValueChanged(object component, EventArgs e)
		{
			base.OnValueChanged(component, e);
		}
		private void ParameterChangedEvent(object sender, EventArgs e)
		{
			m_dirty = true;
		}
		private void DisabledChanged(object sender, EnabledEventArgs e)
		{
			// The event carries the enabled state, so read-only is its inverse.
			m_readOnly = !e.Enabled;
		}
		public override void ResetValue(object component)
		{
			this.SetValue(component, m_defaultValue);
		}
		public override bool ShouldSerializeValue(object component)
		{
			bool booRetVal = false;
			// Example: a default of 10 with LastValue 20 gives true. A non-null default with
			// LastValue never assigned (null) also gives true.
			if ((m_defaultValue != null && !this.m_defaultValue.Equals(this.m_lastValue)))
			{
				booRetVal = true;
			}
			return booRetVal;
		}
		#region Internal Members

		internal DisableGroup DisableGroup { get 
		{
			return m_parameter.DisableGroup;
		}}
		internal AsynchronousDisableGroupMember DisableGroupMember { get 
		{
			return m_parameter.DisableGroupMember;
		}}

        public GuiParameter GuiParameter { get { return m_parameter; }  }
		/// <summary>
		/// Responses gathered
		/// </summary>
		internal ResponseRequest[] ResponseRequests { get {return m_responseRequests;}}
		/// <summary>
		/// The default value
		/// </summary>
		internal object DefaultValue { get { return m_defaultValue; } }
		/// <summary>
		/// The last GetValue value
		/// </summary>
		internal Object LastValue { get { return m_lastValue; } set { m_lastValue = value; } }
		/// <summary>
		/// Indicates whether this property has been changed.
		/// </summary>
		internal bool IsDirty
		{
			get { return m_dirty; }
			set { m_dirty = value; }
		}
		/// <summary>
		/// The request object used to get the value
		/// </summary>
		internal UIAdapters.ResponseRequest ValueRequest { get { return m_valueRequest; } }
		internal Type Type
		{
			get { return m_type; }
			set { m_type = value; }
		}
		#endregion
		#region Property Descriptor members
		public override string Category { get { return m_category; } }
		public DataElement DataElement { get { return m_dataElement; } }
		public CommandUIAction CommandUIAction { get { return m_commandUIAction; } }
		public QueryUIAction QueryUIAction { get { return m_queryUIAction; } }
		public override bool IsReadOnly { get { return m_readOnly; } }
		public override bool CanResetValue(object component)
		{
			return true;
		}
		/// <summary>
		/// No component type is given, so the descriptor is not bound to any particular component
		/// class.
		/// </summary>
		public override Type ComponentType { get { return null; } }
		public override Type PropertyType { get { return m_type; } }
		public override string Description { get { return m_description; } }
		#endregion
	}
}
