using System;
using System.Windows.Forms;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// Keeps a control enabled while its <see cref="DisableGroup"/> is enabled, and disabled while it is disabled.
	/// </summary>
	public class DisableGroupBridge : IDisposable
	{
		Control m_control;
		DisableGroup m_disableGroup;
		EventHandler<EnabledEventArgs> m_disabledChangedHandler;

		/// <summary>
		/// Sets the control's state from the group now and on each change of the group.
		/// </summary>
		public DisableGroupBridge(Control control, DisableGroup disableGroup)
		{
			m_control = control;
			m_disableGroup = disableGroup;
			m_disabledChangedHandler = new EventHandler<EnabledEventArgs>(DisableGroup_DisabledChanged);
			m_disableGroup.DisabledChanged += m_disabledChangedHandler;
			m_control.Disposed += new EventHandler(Control_Disposed);
			UpdateControl();
		}

		void DisableGroup_DisabledChanged(object sender, EnabledEventArgs e)
		{
			UpdateControl();
		}

		void Control_Disposed(object sender, EventArgs e)
		{
			Dispose();
		}

		void UpdateControl()
		{
			// The group may change on any thread; the control is changed on its own.
			if (m_control.InvokeRequired)
			{
				m_control.BeginInvoke(new MethodInvoker(UpdateControl));
				return;
			}
			m_control.Enabled = !m_disableGroup.Disabled;
		}

		/// <summary>
		/// Stops following the group.
		/// </summary>
		public void Dispose()
		{
			m_disableGroup.DisabledChanged -= m_disabledChangedHandler;
		}
	}
}
