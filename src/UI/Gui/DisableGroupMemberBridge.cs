using System;
using System.Windows.Forms;

namespace Agilent.Cdf.Api.UI.Gui
{
	/// <summary>
	/// Keeps a control enabled while its <see cref="AsynchronousDisableGroupMember"/> is enabled, and
	/// disabled while a group of the member is disabled.
	/// </summary>
	public class DisableGroupMemberBridge : IDisposable
	{
		Control m_control;
		AsynchronousDisableGroupMember m_disableGroupMember;
		EventHandler<EnabledEventArgs> m_enabledChangedHandler;

		/// <summary>
		/// Sets the control's state from the member now and on each change of its groups.
		/// </summary>
		public DisableGroupMemberBridge(Control control, AsynchronousDisableGroupMember disableGroupMember)
		{
			m_control = control;
			m_disableGroupMember = disableGroupMember;
			m_enabledChangedHandler = new EventHandler<EnabledEventArgs>(DisableGroupMember_EnabledChanged);
			m_disableGroupMember.EnabledChanged += m_enabledChangedHandler;
			m_control.Disposed += new EventHandler(Control_Disposed);
			UpdateControl();
		}

		void DisableGroupMember_EnabledChanged(object sender, EnabledEventArgs e)
		{
			UpdateControl();
		}

		void Control_Disposed(object sender, EventArgs e)
		{
			Dispose();
		}

		void UpdateControl()
		{
			// The member may change on any thread; the control is changed on its own.
			if (m_control.InvokeRequired)
			{
				m_control.BeginInvoke(new MethodInvoker(UpdateControl));
				return;
			}
			m_control.Enabled = m_disableGroupMember.IsEnabled();
		}

		/// <summary>
		/// Stops following the member.
		/// </summary>
		public void Dispose()
		{
			m_disableGroupMember.EnabledChanged -= m_enabledChangedHandler;
		}
	}
}
