using System;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// A <see cref="DisableGroupMember"/> that tells listeners (such as a screen control) when a
	/// group of it is disabled or enabled. Each data element has one, its Enabler.
	/// </summary>
	public class AsynchronousDisableGroupMember : DisableGroupMember
	{
		/// <summary>
		/// Occurs when a group of this member is disabled or enabled.
		/// </summary>
		public event EventHandler<EnabledEventArgs> EnabledChanged;

		/// <summary>
		/// Creates a member of no group.
		/// </summary>
		public AsynchronousDisableGroupMember()
		{
		}

		internal override void OnEnabledChanged(DisableGroup group)
		{
			EventHandler<EnabledEventArgs> handler = EnabledChanged;
			if (handler != null)
			{
				handler(this, new EnabledEventArgs(group));
			}
		}
	}
}
