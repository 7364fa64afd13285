using System;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// Summary description for EnumPropertyDescriptor.
	/// </summary>
	public class EnumPropertyDescriptor : FeaturePropertyDescriptor
	{
        internal EnumUIAdapter EnumAdapter
        {
            get
            {
                return GuiParameter.Adapter as EnumUIAdapter;
            }
        }

        /// <summary>
        /// Construct an EnumPropertyDescriptor that defines a GUI control for the
        /// given instrument enumeration parameter.
        /// </summary>
        /// <param name="name">the name of the parameter; e.g. "Mode"</param>
        /// <param name="category">the category to be used in the window, i.e. "Trigger"</param>
        /// <param name="description">description information about this parameter, presented as a tool tip</param>
        /// <param name="parameter">the EnumParameter instance that defines this parameter</param>
        /// <param name="commandUIAction">the CommandUIAction instance that represents the GUI --> command interface</param>
        /// <param name="queryUIAction">the QueryUIAction instance that represents the command --> GUI interface</param>
        /// <param name="attrs">an array of attributes that can modify the behavior of the control presented in the user interface</param>
        public EnumPropertyDescriptor(string name, String category, String description,
            EnumParameter parameter, CommandUIAction commandUIAction, QueryUIAction queryUIAction, Attribute[] attrs)
            : base(name, category, description, parameter, commandUIAction, queryUIAction, null, attrs)
        {
            if (parameter != null)
                Type = parameter.DataElement.GetValueType();
        }

		public override void SetValue(Object component, Object value)
		{
            // The value must be the enum type the parameter expects; the cast throws otherwise.
            CommandUIAction.Execute( GuiParameter.SessionId, 
                new ParameterSetRequest[] { ((EnumParameter)(GuiParameter))
                        .CreateValueSetRequest( (System.Enum) value ) }, 
                ResponseRequests );
            OnValueChanged(this, EventArgs.Empty);
		}

        public override object GetValue(Object component)
        {
            bool dataRcvd = false;
            // Shown when the query returns no data.
            object ret = "---";

            // Returns the cached value unless it has been marked dirty, so repeated grid refreshes
            // do not query the instrument again.
            if (! IsDirty)
                return LastValue;


            // Query for the value 
            dataRcvd = QueryUIAction.Execute( GuiParameter.SessionId, 
                new ParameterSetRequest[0], ResponseRequests );
            if (dataRcvd)
            {
                ret = ValueRequest.Response;
            }

            LastValue = ret;
            IsDirty = false;
            return LastValue;

        }
	}
}
