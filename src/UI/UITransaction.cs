using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Agilent.Cdf.Api.Portability;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Carries one request (a parsed SCPI message unit, or a GUI entry) to its action: the session
	/// and a cache of the proposed and answered values, keyed by data element (and by group for
	/// group snapshots). The cache starts with the session under <see cref="SessionIdDataElement"/>.
	/// </summary>
	/// <remarks>
	/// Parsers may open nested scopes. Inside one, values are added to and replaced in a table of
	/// their own, which <see cref="EndNestedTransaction"/> discards; reads look from the innermost
	/// scope outwards.
	/// </remarks>
	internal class UITransaction : IDisposable
	{
		private UIAction m_action;
		private SessionId m_sessionId;
		private Hashtable m_root;
		// The nested scopes, innermost last.
		private List<Hashtable> m_scopes = new List<Hashtable>();

		internal UITransaction(UIAction action, SessionId sessionId)
		{
			m_action = action;
			m_sessionId = sessionId;
			m_root = new Hashtable();
			m_root.Add(SessionIdDataElement.Instance, sessionId);
		}

		/// <summary>
		/// The session of the request.
		/// </summary>
		public SessionId SessionId
		{
			get { return m_sessionId; }
		}

		/// <summary>
		/// The table of the innermost scope, where adapters add what they read.
		/// </summary>
		internal IDictionary Dictionary
		{
			get { return m_scopes.Count == 0 ? m_root : m_scopes[m_scopes.Count - 1]; }
		}

		/// <summary>
		/// The outermost table: the values that the action will run with.
		/// </summary>
		internal Hashtable Snapshot
		{
			get { return m_root; }
		}

		/// <summary>
		/// Adds a value to the innermost scope; throws if the element already has one there.
		/// </summary>
		internal void AddValue(DataElement dataElement, object value)
		{
			Dictionary.Add(dataElement, value);
		}

		/// <summary>
		/// Sets a value in the innermost scope, replacing any there.
		/// </summary>
		internal void SetValue(DataElement dataElement, object value)
		{
			Dictionary[dataElement] = value;
		}

		/// <summary>
		/// The value of an element in its external (downcast) form, from the innermost scope that
		/// has one; null if none has.
		/// </summary>
		internal object GetValue(DataElement dataElement)
		{
			object value = Find(dataElement);
			if (value == null)
			{
				return null;
			}
			return ((IArgument)dataElement).Downcast(value);
		}

		/// <summary>
		/// Whether some scope has a value for the element.
		/// </summary>
		internal bool HaveValue(DataElement dataElement)
		{
			return Find(dataElement) != null;
		}

		private object Find(object key)
		{
			for (int i = m_scopes.Count - 1; i >= 0; i--)
			{
				if (m_scopes[i].Contains(key))
				{
					return m_scopes[i][key];
				}
			}
			return m_root[key];
		}

		/// <summary>
		/// Stores the snapshot object of a group.
		/// </summary>
		internal void AddObject(DataElementGroup group, object snapshot)
		{
			m_root[group] = snapshot;
		}

		/// <summary>
		/// The snapshot object of a group; null if none is stored.
		/// </summary>
		internal object GetObject(DataElementGroup group)
		{
			return m_root[group];
		}

		/// <summary>
		/// Opens a nested scope.
		/// </summary>
		internal void BeginNestedTransaction()
		{
			m_scopes.Add(new Hashtable());
		}

		/// <summary>
		/// Opens a nested scope for a parser of type <paramref name="owner"/>; the reader's pool
		/// is not needed, since each scope gets a table of its own.
		/// </summary>
		internal void BeginNestedTransaction(Type owner, Dictionary<Type, Hashtable> pool)
		{
			BeginNestedTransaction();
		}

		/// <summary>
		/// Closes the innermost scope, discarding its values.
		/// </summary>
		internal void EndNestedTransaction()
		{
			if (m_scopes.Count == 0)
			{
				throw new InvalidOperationException("No nested transaction to end.");
			}
			m_scopes.RemoveAt(m_scopes.Count - 1);
		}

		/// <summary>
		/// Runs the action on the values of the transaction.
		/// </summary>
		/// <returns><c>false</c> if the action did not run its delegates.</returns>
		internal virtual bool Execute()
		{
			return m_action.Execute(m_root, this);
		}

		/// <summary>
		/// Calls a delegate of the action. Values of ref and out parameters come back in
		/// <paramref name="args"/>. An InstrumentException thrown by the delegate is rethrown as
		/// itself, so that it reaches the session.
		/// </summary>
		/// <returns><c>true</c>: the delegate was called.</returns>
		internal bool TryInvoke(Delegate method, object[] args, out object result)
		{
			try
			{
				result = AgilentDelegate.Invoke(method, args);
			}
			catch (TargetInvocationException e)
			{
				InstrumentException instrumentException = e.InnerException as InstrumentException;
				if (instrumentException != null)
				{
					throw instrumentException;
				}
				throw;
			}
			return true;
		}

		/// <summary>
		/// Ends the transaction; its values are dropped.
		/// </summary>
		public void Dispose()
		{
			m_scopes.Clear();
		}
	}
}
