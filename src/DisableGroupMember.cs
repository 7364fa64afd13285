using System;
using System.Collections.Generic;

namespace Agilent.Cdf.Api
{
	/// <summary>
	/// Something that a <see cref="DisableGroup"/> can disable, such as a SCPI command. It is
	/// enabled unless one of the groups it belongs to is disabled.
	/// </summary>
	public class DisableGroupMember
	{
		// Created on the first Add, since most members never join a group.
		private List<DisableGroup> m_groups;

		/// <summary>
		/// Creates a member of no group.
		/// </summary>
		public DisableGroupMember()
		{
		}

		internal void AddGroup(DisableGroup group)
		{
			lock (this)
			{
				if (m_groups == null)
				{
					m_groups = new List<DisableGroup>();
				}
				m_groups.Add(group);
			}
		}

		internal void RemoveGroup(DisableGroup group)
		{
			lock (this)
			{
				if (m_groups != null)
				{
					m_groups.Remove(group);
				}
			}
		}

		/// <summary>
		/// True unless a group this member belongs to is disabled.
		/// </summary>
		public bool IsEnabled()
		{
			return FindDisablingGroup() == null;
		}

		/// <summary>
		/// Folds this member's state into <paramref name="e"/>: if a group of this member is
		/// disabled, <c>e.Enabled</c> becomes false and <c>e</c> takes that group's custom
		/// message; an enabled member leaves <paramref name="e"/> as it is.
		/// </summary>
		/// <returns>Whether this member is enabled.</returns>
		public bool IsEnabled(EnabledEventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}
			DisableGroup group = FindDisablingGroup();
			if (group != null)
			{
				e.Enabled = false;
				e.Custom = group.Custom;
			}
			return group == null;
		}

		private DisableGroup FindDisablingGroup()
		{
			lock (this)
			{
				if (m_groups != null)
				{
					foreach (DisableGroup group in m_groups)
					{
						if (group.Disabled)
						{
							return group;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Called by a group of this member when it is disabled or enabled.
		/// </summary>
		internal virtual void OnEnabledChanged(DisableGroup group)
		{
		}
	}
}
