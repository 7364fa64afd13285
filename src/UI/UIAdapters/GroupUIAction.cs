using System;
using System.Collections;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// The work of a group action: it sets a <see cref="DataElementGroup"/> from a snapshot
	/// object, and the coupling and device methods take that snapshot as their one argument.
	/// </summary>
	internal class GroupUIAction
	{
		private Delegate m_couplingMethod;
		private Delegate m_deviceActionMethod;
		private DataElementGroup m_group;
		private bool m_storeAfterDeviceActionMethodCalled;

		internal GroupUIAction(Delegate couplingMethod, Delegate deviceActionMethod, DataElementGroup group, bool storeAfterDeviceActionMethodCalled)
		{
			if (group == null)
			{
				throw new ArgumentNullException("group");
			}
			m_couplingMethod = couplingMethod;
			m_deviceActionMethod = deviceActionMethod;
			m_group = group;
			m_storeAfterDeviceActionMethodCalled = storeAfterDeviceActionMethodCalled;
		}

		/// <summary>
		/// Takes the group's snapshot from the cache, or builds it from the group's values with
		/// the cached <paramref name="values"/> of <paramref name="elements"/>; runs the coupling
		/// method on it, sets the group from it, and runs the device method if something changed
		/// or if it is to run anyway. If asked to, stores the group's new values in the cache.
		/// </summary>
		/// <returns>Whether the device method was called.</returns>
		internal bool Execute(DataElement[] elements, object[] values, IDictionary cache, UITransaction transaction, bool runDeviceActionOnlyIfSomethingChanged)
		{
			object snapshot = cache[m_group];
			if (snapshot == null)
			{
				snapshot = m_group.GetSettings(elements, values);
			}

			object ignored;
			if (m_couplingMethod != null)
			{
				transaction.TryInvoke(m_couplingMethod, new object[] { snapshot }, out ignored);
			}

			bool changed = m_group.SetSettings(snapshot, null, transaction.SessionId);

			bool called = false;
			if (m_deviceActionMethod != null && (changed || !runDeviceActionOnlyIfSomethingChanged))
			{
				called = transaction.TryInvoke(m_deviceActionMethod, new object[] { snapshot }, out ignored);
			}

			if (m_storeAfterDeviceActionMethodCalled)
			{
				cache[m_group] = m_group.GetData();
			}
			return called;
		}
	}
}
