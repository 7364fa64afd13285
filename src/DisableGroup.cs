using System;
using System.Collections.Generic;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// A switch that enables or disables a set of members (commands, queries, data elements or
	/// enum values) together. While the group is disabled, each of its members reports that it
	/// is not enabled.
	/// </summary>
	public class DisableGroup
	{
		private string m_name;
		private bool m_disabled;
		private List<DisableGroupMember> m_members = new List<DisableGroupMember>();
		private StatusSystem.ResourceId m_custom = new StatusSystem.ResourceId((Enum)null);

		/// <summary>
		/// Occurs when <see cref="Disabled"/> changes.
		/// </summary>
		public event EventHandler<EnabledEventArgs> DisabledChanged;

		/// <summary>
		/// Creates an enabled group with no members.
		/// </summary>
		/// <param name="name">The name of the group.</param>
		public DisableGroup(string name)
		{
			m_name = name;
		}

		/// <summary>
		/// Whether the members of this group are disabled.
		/// </summary>
		public bool Disabled
		{
			get { return m_disabled; }
			set
			{
				DisableGroupMember[] members;
				lock (m_members)
				{
					m_disabled = value;
					members = m_members.ToArray();
				}
				EventHandler<EnabledEventArgs> handler = DisabledChanged;
				if (handler != null)
				{
					handler(this, new EnabledEventArgs(this));
				}
				foreach (DisableGroupMember member in members)
				{
					member.OnEnabledChanged(this);
				}
			}
		}

		/// <summary>
		/// The custom status message reported for the members while the group is disabled; a
		/// null resource when there is none.
		/// </summary>
		internal StatusSystem.ResourceId Custom
		{
			get { return m_custom; }
		}

		/// <summary>
		/// Adds a member to this group. A member may belong to several groups.
		/// </summary>
		public void Add(DisableGroupMember member)
		{
			if (member == null)
			{
				throw new ArgumentNullException("member");
			}
			lock (m_members)
			{
				m_members.Add(member);
			}
			member.AddGroup(this);
		}

		/// <summary>
		/// Removes a member from this group.
		/// </summary>
		public void Remove(DisableGroupMember member)
		{
			if (member == null)
			{
				throw new ArgumentNullException("member");
			}
			lock (m_members)
			{
				m_members.Remove(member);
			}
			member.RemoveGroup(this);
		}

		/// <summary>
		/// The name of the group.
		/// </summary>
		public override string ToString()
		{
			return m_name;
		}
	}
}
