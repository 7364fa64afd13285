using System;
using System.ComponentModel;

using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// Create a <see cref="PropertyDescriptor"/> for a <see cref="StringParameter"/>.
	/// </summary>
	public class StringPropertyDescriptor : FeaturePropertyDescriptor
	{
		/// <summary>
		/// Creates an instance of this <see cref="PropertyDescriptor">PropertyDescriptor</see> class.
		/// </summary>
		/// <param name="name">The name of this <see cref="PropertyDescriptor"/>.</param>
		/// <param name="category">The grouping with which this PropertyDescriptor is displayed. </param>
		/// <param name="description">A datasheet style description of this PropertyDescriptor.</param>
		/// <param name="parameter">The <see cref="FeatureElement"/> to which this PropertyDescriptor will provide input/output capability.</param>
		/// <param name="commandUIAction">The <see cref="CommandUIAction"/> associated with the parameter on which this PropertyDescriptor is based.</param>
		/// <param name="queryUIAction">The <see cref="QueryUIAction"/> associated with the parameter on which this PropertyDescriptor is based.</param>
		/// <param name="attrs">An optional array of attributes<b></b></param>
		public StringPropertyDescriptor(string name, string category, string description, StringParameter parameter, CommandUIAction commandUIAction, QueryUIAction queryUIAction, System.Attribute[] attrs)
			:
            base(name, category, description, parameter, commandUIAction, queryUIAction, typeof(string), attrs)
		{
		}


		/// <summary>
		/// Write to a parameter through the corresponding <see cref="ParameterSetRequest"/>.
		/// </summary>
		public override void SetValue(object component, object value)
		{
			string val = value as string;
			// The value is sent through the command action, and listeners are notified afterwards.
			// A non-string value is sent as null.
			CommandUIAction.Execute
				(GuiParameter.SessionId, new ParameterSetRequest[] { GuiParameter.CreateValueSetRequest(val, true) }, ResponseRequests);

			OnValueChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Any time the <see cref="PropertyGrid"/> needs a new value.
		/// </summary>
		public override object GetValue(Object component)
		{
			bool valid = false;
			object ret = "---";

			// The cached value is returned until something marks the descriptor dirty, which
			// avoids a query on every grid repaint.
			if (IsDirty == false) 
			{
				return LastValue;
			}

			//query only if marked Dirty since last read.
			valid = QueryUIAction.Execute(GuiParameter.SessionId, new ParameterSetRequest[0], this.ResponseRequests);

			// When the query fails, "---" is cached and shown as the placeholder.
			if (!valid)
			{
				ret = "---";
			}
			else
			{
				ret = GuiParameter.FormatResponse(ValueRequest);
				ret = ((string)ret).Trim();
			}

			// Cache the result for future calls to GetValue
			LastValue = ret;
			// The value is marked clean even after a failed query, so no new query happens until
			// the descriptor is made dirty again.
			IsDirty = false;

			return LastValue;
		}
	}
}
