using System;
using System.Windows.Forms;

using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// 
	/// </summary>
	public class NumericTextBoxBridge : SimpleBridge
	{
		KeyEventHandler m_KeyDownHandler;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="control"></param>
		/// <param name="commandUIAction"></param>
		/// <param name="queryUIAction"></param>
		public NumericTextBoxBridge(NumericParameter parameter, Control control,
			CommandUIAction commandUIAction, QueryUIAction queryUIAction)
			: base(parameter, control,
			commandUIAction, queryUIAction)
		{
			#region New Stuff
			// Nothing is subscribed for a null control; the base constructor also returns early
			// when the parameter is null, leaving GuiControl null.
			if (control == null)
				return;
			// Step up/down support
			control.KeyDown += m_KeyDownHandler = new System.Windows.Forms.KeyEventHandler(Control_KeyDown);
			// Base Init has already subscribed its own Disposed handler; this one also removes the
			// KeyDown handler.
			control.Disposed += new EventHandler(Control_Disposed);
			#endregion
		}

		~NumericTextBoxBridge()
		{
			RemoveEventHandlers();
		}

		internal override void RemoveEventHandlers()
		{
			base.RemoveEventHandlers();
			// Skips the unsubscribe when the constructor returned before the key handler was
			// attached, or when the base constructor left GuiControl null.
			if (m_KeyDownHandler != null && this.GuiControl != null)
				this.GuiControl.KeyDown -= m_KeyDownHandler;
		}

		void Control_Disposed(object sender, EventArgs e)
		{
			this.RemoveEventHandlers();
		}

		/// <summary>
		/// Step the DataElement by the integer number of minimum step sizes. <b>Depreciated!  Use the method on the NumericParameter</b>
		/// </summary>
		/// <param name="n"></param>
		/// <returns></returns>
		public bool Step(int n)
		{
			return this.CommandAction.Execute(Parameter.SessionId, new ParameterSetRequest[] { ((NumericParameter)Parameter).CreateValueStepRequest(n) });
		}

		/// <summary>
		/// Set the value of the DataElement equal to its maximum.
		/// </summary>
		/// <returns></returns>
		public bool SetToMax()
		{
			return this.CommandAction.Execute(Parameter.SessionId, new ParameterSetRequest[] { ((NumericParameter)Parameter).CreateSetToMaxRequest() });
		}

		/// <summary>
		/// Set the value of the DataElement equal to its minimum.
		/// </summary>
		/// <returns></returns>
		public bool SetToMin()
		{
			return this.CommandAction.Execute(Parameter.SessionId, new ParameterSetRequest[] { ((NumericParameter)Parameter).CreateSetToMinRequest() });
		}

		/// <summary>
		/// Set the value of the DataElement equal to its default.
		/// </summary>
		/// <returns></returns>
		public bool SetToDefault()
		{
			return this.CommandAction.Execute(Parameter.SessionId, new ParameterSetRequest[] { ((NumericParameter)Parameter).CreateSetToDefRequest() });
		}

		/// <summary>
		/// Only the bare Up and Down keys step the value; KeyData includes modifiers, so Shift+Up
		/// and similar keys fall through untouched.
		/// </summary>
		void Control_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyData)
			{
				case Keys.Up:
					this.Step(1);
					// Marks the key as consumed so the text box does not also act on it; this
					// happens even if the step command fails.
					e.Handled = true;
					break;
				case Keys.Down:
					this.Step(-1);
					e.Handled = true;
					break;
			}
		}

		/// <summary>
		/// Hides the base Dispose; both only remove event handlers.
		/// </summary>
		public void Dispose()
		{
			this.RemoveEventHandlers();
		}
	}
}
