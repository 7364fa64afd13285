using System;
using System.Collections;
using System.Diagnostics;			// for trace
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// Base class for all data elements
	/// </summary>
	/// <remarks>
	///		A DataElement represents the concept of a named and typed value that
	///		exists in the instrument's memory and (potentially) maps directly to an
	///		equivalent datum in the instrument itself. Common examples include Span, 
	///		Center, Auto Sweep Time, etc.
	/// 
	///		A data element may have a factory-default value that should be used to
	///		set the value when an instrument preset or *RST is peformed.
	/// 
	///		A subset of all data elements are actual values in the instrument. For
	///		example, there is a long which holds the raw sweep data (as opposed to the
	///		dependent values that must be computed from this raw data). Many data
	///		elements are mere configuration parameters, such as the 
	///		Resolution Bandwidth. In general, data elements fall into three categories:
	///		<list type="comment">
	///		<item>Actual data
	///			<description>Sweep data, error codes, etc.</description></item>
	///		<item>Configuration
	///			<description>Span, Resolution Bandwidth, etc.</description></item>
	///		<item>Independent Virtual
	///			<description>A data element that affects the physical state of the instrument
    ///			but is not actually data nor is a configuration quantity.
    ///			For example, there is a virtual data element for soft keys that
    ///			either press or release the corresponding key in the instrument.</description></item>
	///		<item>Dependent Virtual
	///			<description>A special virtual data element that is used solely to gather
	///			dependent values from the instrument like Marker X values.</description></item>
	///		</list>
	/// 
	/// </remarks>
	abstract public class DataElement : IPersistable, IArgument,
		IParseable, ISAExtensions
	{
        /// <summary>
        /// Hooked to the test utility's reset event so the message catalog is registered again when
        /// tests restore initial state.
        /// </summary>
        private static class Test
		{
			static public void RestoreInitialState(
				object sender,
				EventArgs e)
			{
				DataElement.Initialize();
			}
		}

		// The current value of this data element.
		private object m_value;
		// Event to signal when data element value has been invalidated (changed) and
		//    dependent actions need to be altered (aka, taken again, as per inspiration from Gui Parameters).
		[NonSerialized]
		private EventHandler m_invalidated;

		// The factory-default value for this data element, associated with the *RST command.
		// This member is private because its interface is a bit weird, with respect to the
		// fact that some data element classes provide read-only access to the factory-default
		// value. This is done by overriding the FactoryDefaultValue property to force a read-only
		// access to the default value.
		private object m_defaultValue;

		[NonSerialized]
		private EventHandler m_factoryDefaultValueChanged;

		/// <summary>
		/// Static object used to lock data elements during a variety of operations.
		/// </summary>
		/// 
		/// <remarks>
		/// <para>
		/// Every derived DataElement class should invoke Monitor.Enter in its 
		/// implementation of IPersistable.Value (get and set) and ISAExtensions.GetRawValue
		/// and ISAExtensions.ConstrainAndSetValue (before they do anything else, that is)
		/// to avoid collision and possible deadlock.
		/// 
		/// Note that this scheme does not synchronize access to individual data elements,
		/// which would be desirable in the future, perhaps by giving each data element
		/// its own sync object.
		/// 
		/// NOTE: This member must be declared *before* the static constructor (and
		/// initialized, if desired, on that line) because of the order in which code
		/// is executed by the JIT compiler.
		/// </para>
		/// </remarks>

		static private object s_privateSyncRoot = "";

		/// <summary>
		/// The static constructor registers the message catalog once, before any data element is
		/// used.
		/// </summary>
		static DataElement ()
		{
			TestUtil.OnRestoreInitialState += new EventHandler(DataElement.Test.RestoreInitialState);
			Initialize();
		}

		static private void Initialize ()
		{
			// Register our message catalog.
			ResourceManager catalogR = new ResourceManager(
				"Agilent.Cdf.Api.UI.DataAccessCustomStrings",
				typeof (DataElement).Assembly);

			StatusSystem.RegisterMessageCatalog(
				typeof (DataAccessCustomStrings), catalogR);
		}

		/// <summary>
		/// Converts a value from its downcast form into the form stored by this data element.
		/// </summary>
		internal abstract object Upcast(object value);

		/// <summary>
		/// Converts a stored value into its downcast form.
		/// </summary>
		internal abstract object Downcast(object value);

		// Disable notification when some or all of these data elements's values are
		// enabled/disabled.  For example, this feature is used when a GuiRequest is
		// used to collect a group of values from a model - the group is disabled
		// while gethering the values, then reenabled when finished.
		// When an element is diabled in this way then accessing the value yields an
		// exception of ScpiStatusNumber.SettingsConflict.
        private AsynchronousDisableGroupMember m_enabler = new AsynchronousDisableGroupMember();

		/// <summary>
		/// The member that enables or disables access to this data element's value.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public AsynchronousDisableGroupMember Enabler
		{
			get { return m_enabler; }
		}

		/// <summary>
		/// This class can only be used as a base class, and the constructor given is the only
		/// available constructor for extending the class.
		/// </summary>
		/// <param name="defaultValue">
		/// The value to return from the FactoryDefaultValue property. This must be non-null.
		/// This value may be returned as a result of a *RST.
		/// <seealso cref="DataElement.FactoryDefaultValue"/>
		/// </param>
		protected DataElement (object defaultValue)
		{
			// the code makes use of nulls here and there, exercise caution if you wish to
			// alter this.
			m_value = m_defaultValue = defaultValue;
			// The default value must be non-null; the fatal session makes a null default fail
			// construction. Since the default sets the type, this check cannot fail on type.
			BaseConstrain(defaultValue, SessionId.FatalConstraintSessionId);
		}

		/// <summary>
		/// Handler signature for change notifications.
		/// </summary>
		protected delegate void OnChangedHandler(EventArgs e);

		/// <summary>
		/// An internal member to avoid code duplication
		/// </summary>
		/// <param name="handler"></param>
		/// <param name="e"></param>
		protected void OnChangedHelper (EventHandler handler, EventArgs e)
		{
			if (handler != null)
				handler(this, e);
		}


		/// <summary>
		/// thread-safe get value
		/// </summary>
		/// <returns></returns>
		protected object ThreadSafeGet ()
		{
			object retVal;

			// One shared static lock covers every data element, so reads and writes of different
			// elements also serialize against each other.
			lock (s_privateSyncRoot)
			{
				retVal = m_value;
			}
			return retVal;
		}


		/// <summary>
		/// thread-safe set value
		/// </summary>
		/// <param name="newValue"></param>
		protected void ThreadSafeSet (object newValue)
		{
			lock (s_privateSyncRoot)
			{
				m_value = newValue;
			}
		}


		/// <summary>
		/// thread-safe and upcast and constrain all at the same time, so that
		/// callers can be confident that they are being cast and constrained
		/// </summary>
		/// <param name="newValue"></param>
		private void CheckedThreadSafeSet (object newValue)
		{
			// Make this a non-recoverable constraint.
			newValue = Upcast(Constrain(Downcast(newValue), SessionId.FatalConstraintSessionId));
			ThreadSafeSet(newValue);
		}


		// sessionId represents the constraint session id.
		internal virtual void SetValue (object newValue, SessionId sessionId)
		{
			// Unlike the Value setter, this skips the enabled check and the downcast, and raises
			// no invalidation.
			ThreadSafeSet(Upcast(Constrain(newValue, sessionId)));
		}


		/// <summary>
		/// Internal support for the syncronized access of Value property.
		/// </summary>
		/// <remarks>
		/// See the Value property and its setter for more info.
		/// </remarks>
		internal virtual object Value
		{
			get
			{
				// A disabled element refuses both read and write with a SettingsConflict error,
				// not a stale value.
				if (!Enabler.IsEnabled())
					throw new InstrumentException(ScpiStatusNumber.SettingsConflict);

				object value = ThreadSafeGet();
				return value;
			}

			set
			{
				if (!Enabler.IsEnabled())
					throw new InstrumentException(ScpiStatusNumber.SettingsConflict);

				CheckedThreadSafeSet(value);
				// Listeners are notified on every set, even if the value is unchanged.
				OnInvalidated(EventArgs.Empty);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification="This is a method because Object.GetType() is a method and may be complicated or slow.")]
		internal virtual Type GetValueType()
		{
			// Uses the current value, so the type is the runtime type of what was last stored; it
			// throws if a value was set to null without constraint.
			return m_value.GetType();
		}

		/// <summary>
		/// Occurs after each change of the control's <see cref="Value"/> property as a result of value recall, entering SCPI command, or typing by user.
		/// </summary>
		/// <remarks>
		/// The <c>DataElement</c>'s value is "invalied" after each of these routine use cases.  This is done so that commonly-expensive
		/// assets can use the published event to perform optimized, deferred actions.  A good example
		/// is updating Gui elements.
		/// <seealso cref="Agilent.Cdf.Api.UI.Gui.GuiRequest.PerformAction"/>
		/// </remarks>
		/// <remarks>This event should not be generally used by clients.  Gui uses this for special purposes.
		/// For example, when a DataElement is fixed by some other DataElement's value, the
		/// fixed DataElement will be invalidated, but remain constant.  This is to allow
		/// the Gui the opportunity to refresh the fixed element's display -- there may be
		/// a legal value of the fixed member that is dependent on the value of some other
		/// member.
		/// </remarks>
		internal event EventHandler Invalidated
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add		  { m_invalidated += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove    { m_invalidated -= value; }
		}

		/// <summary>
		/// notify listeners that this DataElement is invalidated.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnInvalidated (EventArgs e)
		{
			OnChangedHelper(m_invalidated, e);
		}

		internal void Invalidate ()
		{
			OnInvalidated(EventArgs.Empty);
		}


		internal object FactoryDefaultValue
		{
			get
			{
				object retVal;

				lock (s_privateSyncRoot)
				{
					retVal = m_defaultValue;
				}
				return retVal;
			}

			set
			{
				lock (s_privateSyncRoot)
				{
					m_defaultValue = value;
				}
			}
		}

		/// <summary>
		/// event to subscribe to notification of default value changes.
		/// </summary>
		[Obsolete("Use Invalided event instead.  Obsoleted 4/3/07.")]
		internal event EventHandler FactoryDefaultValueChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add      { m_factoryDefaultValueChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove    { m_factoryDefaultValueChanged -= value; }
		}

		/// <summary>
		/// notify factory default value changed.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnFactoryDefaultValueChanged (EventArgs e)
		{
			// Anytime this changes we might need to notify. First notify internal classes
			// who really want to know. Remainder of this function is for public consumption.
			OnChangedHelper(m_factoryDefaultValueChanged, e);
			// The obsolete event fires first, then the general invalidation, so both kinds of
			// subscriber see default changes.
			OnChangedHelper(m_invalidated, e);
		}

		/// <summary>
		/// The factory-default value of this data element, constrained based on the
		/// capabilities of the instrument. In other words, this is the value to use
		/// as a result of a *RST.
		/// </summary>
		/// <seealso cref="FactoryDefaultValue"/>
		protected virtual object CurrentDefaultValue
		{
			// The discard session means constraint problems with the stored default do not surface
			// here.
			get { return Upcast(Constrain(Downcast(FactoryDefaultValue), SessionId.DiscardSessionId)); }
		}

		internal virtual object Constrain (object valueToConstrain, SessionId sessionId)
		{
			object constrainedValue = BaseConstrain(valueToConstrain, sessionId);
			return constrainedValue;
		}

		private object BaseConstrain (object valueToConstrain, SessionId sessionId)
		{
			if (valueToConstrain == null)
			{
				throw new ConstraintException(
					ScpiStatusNumber.SystemError,
					DataAccessCustomStrings.CannotConstrainNullValues);
			}

			// The runtime type of the default value is the type rule: a value must be that type or
			// derived from it. For example, with a default of type double, an int is rejected with
			// DataTypeError.
			if (!m_defaultValue.GetType().IsAssignableFrom(valueToConstrain.GetType()))
			{
				throw new ConstraintException(
					ScpiStatusNumber.DataTypeError,
					DataAccessCustomStrings.ValueNotSameType,
					valueToConstrain.ToString(),
					m_defaultValue.GetType().ToString());
			}

			return valueToConstrain;
		}


		// Called in two cases: to check for first character of a command header,
		// or, to check for the first character of a physical mnemonic.
		/// <summary>
		/// Value is valid mnemonic.
		/// </summary>
		/// <param name="ch"></param>
		/// <returns></returns>
		internal virtual bool IsValidFirstChar (char ch)
		{
			return true;
		}

		#region IPeristent Support Functions

		// In layered session, this value represents exactly the value of
		// an element to be recorded in a save/recall buffer.
		// In non-layered current value and 'in the instrument'
		// value are the same and so getting current value is
		// always no problem (see the of the property definition elsewhere).
		// This can throw ConstraintException - the object cannot be truely persisted if
		// not currently valid.
		object IPersistable.Value
		{
			get
			{
				// m_state is static, so this checks the global transaction state set by StartSave,
				// not a per-element state.
				if (m_state != State.Saving)
				{
					throw new InvalidOperationException("Must call StartSave() before reading Value.");
				}
				return Value;
			}

			set
			{
				// The value is taken only inside a recall transaction.
				if (m_state != State.Recalling || m_recallElements == null)
				{
					throw new InvalidOperationException("Must call StartRecall() before setting Value.");
				}
				// The previous value is recorded before the overwrite so FinishRecall can compare
				// and notify only on a real change.
				m_recallElements.Add(new RecallEntry(this, m_value));
				// No constraints here.  Constraining here could
				// cause a problem if the value is recalled while
				// the element is fixed by another element.  Put the
				// wrong value in and the constraint framework won't
				// be able to figure out a way to change the fixing
				// element.  Persisted data is used as a work area
				// and never given to the operator; if you recall
				// bad data, there's not much point to trying to
				// make the data safe when that data is about to
				// disappear anyway before the data is finally
				// committed to the instrument.  Constraints are
				// instead applied after recall is complete; see
				// the CommitRecallValue method to see the value
				// assigned from the persisted data and the 
				// constraint applied.
				m_value = value;
			}
		}

		/// <summary>
		/// Value of this element, restored to its factory default.
		/// </summary>
		/// <remarks>
		/// Unless fixed, the value will not be constrained so
		/// that knob turns will fail properly because of illegal values.
		/// </remarks>
		object IPersistable.FactoryDefaultValue
		{
			get { return FactoryDefaultValue; }
		}

		private void CommitRecallValue (object previousValue, SessionId sessionId)
		{
			// sessionId is the constraint session id.
			m_value = Constrain(m_value, sessionId);

			// If the recalled value is different from the previous value,
			// notify.
			if (!m_value.Equals(previousValue))
				OnInvalidated(new EventArgs());
		}

		#endregion


		#region IArgument Members

		object IArgument.Value
		{
			get { return Downcast(Value); }
			set { Value = Upcast(value); }
		}

		object IArgument.Upcast(object value)
		{
			return Upcast(value);
		}

		object IArgument.Downcast(object value)
		{
			return Downcast(value);
		}

		#endregion

		#region IParseable Members

		bool IParseable.IsValidFirstChar(char ch)
		{
			return IsValidFirstChar(ch);
		}

		#endregion

		#region ISAExtensions Members

		internal static class SAExtensions
		{
			internal static object SyncRoot
			{
				get { return s_privateSyncRoot; }
			}
		}

		void ISAExtensions.SetNumericSuffixMinimumToIllegalValueOfZero()
		{
			throw new InvalidOperationException("Cannot set Numeric Suffix properties on " +
				"anything but NumericSuffixDataElements");
		}

		object ISAExtensions.Constrain(object valueToConstrain, SessionId sessionId, bool hack)
		{
			return Constrain(valueToConstrain, sessionId);
	    }

		object ISAExtensions.ConstrainAndSetValue(object value)
		{
			// No constraint error checking here for backward compatibility.
			value = Constrain(value, SessionId.DiscardSessionId);
			// A constraint failure is discarded, so the constrained value is stored and returned
			// whatever it is.
			ThreadSafeSet(Upcast(value));
			OnInvalidated(EventArgs.Empty);
			return value;
		}

		void ISAExtensions.SetInternalUnit(Enum unit)
		{
			throw new InvalidOperationException("Cannot set Internal Unit on " +
				"anything but a FixedUnitDataElement.");
		}

		void ISAExtensions.SetAccuracy(Accuracy accuracy)
		{
			throw new InvalidOperationException("Cannot set Internal Unit on " +
				"anything but a DoubleDataElement.");
		}

		void ISAExtensions.SetPrecision(Precision precision)
		{
			throw new InvalidOperationException("Cannot set Internal Unit on " +
				"anything but a DoubleDataElement.");
		}

		#endregion

		//
		// TRANSACTION SUPPORT
		//

		internal enum State
		{
			Normal = 0,
			Saving,
			Recalling,
			PreAction,
			GatheringValuesForMainAction,
			StoringReturnsFromMainAction,
			GatheringValuesForQuery
		}

		/// <summary>
		/// This is static, so only one save or recall transaction can run at a time across all
		/// elements; the shared lock enforces that.
		/// </summary>
		static private State m_state = State.Normal;
		static private ArrayList m_recallElements;

		private class RecallEntry
		{
			public DataElement Element
			{
				get { return m_element; }
			}
			public object PreviousValue
			{
				get { return m_previousValue; }
			}

			public RecallEntry(DataElement element, object previousValue)
			{
				m_element = element;
				m_previousValue = previousValue;
			}

			private DataElement m_element;
			private object m_previousValue;
		}


		internal static void LockAll ()
		{
			LockAll(State.PreAction);
		}

		internal static void LockAll (State newState)
		{
			// The lock is held across calls until UnlockAll; every LockAll must be paired with
			// UnlockAll on the same thread or Monitor.Exit throws.
			Monitor.Enter(s_privateSyncRoot);
			m_state = newState;
		}

		internal static void UnlockAll ()
		{
			// The state is reset before the lock is released, so the next holder's state is not
			// overwritten.
			m_state = State.Normal;
			Monitor.Exit(s_privateSyncRoot);
		}

		internal static void StartSave ()
		{
			LockAll(State.Saving);
		}

		internal static void FinishSave ()
		{
			UnlockAll();
		}

		/// <summary>
		/// Marks the start of a command transaction.
		/// </summary>
		/// <remarks>
		/// <para>
		/// In concert with <c>FinishCommandTransaction</c>, this method
		/// logically wraps the execution of a command in this system.
		/// </para>
		/// <para>
		/// For historic and performance reasons, this method does not, however,
		/// currently enter a C# <c>lock</c> on the private sync root object.
		/// </para>
		/// </remarks>
		internal static void StartCommandTransaction ()
		{
		}

		internal static void FinishCommandTransaction ()
		{
		}

		/// <summary>
		/// Marks the start of a query transaction.
		/// </summary>
		/// <remarks>
		/// <para>
		/// In concert with <c>FinishQueryTransaction</c>, this method
		/// logically wraps the execution of a query in this system.
		/// </para>
		/// <para>
		/// For historic and performance reasons, this method does not, however,
		/// currently enter a C# <c>lock</c> on the private sync root object.
		/// </para>
		/// </remarks>
		internal static void StartQueryTransaction ()
		{
		}

		internal static void FinishQueryTransaction ()
		{
		}

		internal static void StartRecall ()
		{
			LockAll(State.Recalling);
			m_recallElements = new ArrayList();
		}

		internal static void FinishRecall (SessionId sessionId)
		{
			if (m_recallElements == null)
			{
				throw new InvalidOperationException("FinishRecall() called before StartRecall().");
			}
			// Recalled values are constrained only here, after all elements are written, so values
			// that fix one another are checked together.
			try
			{
				foreach (RecallEntry entry in m_recallElements)
				{
					entry.Element.CommitRecallValue(entry.PreviousValue, sessionId);
				}
			}
			finally
			{
				// The list is cleared before unlocking, so a second FinishRecall without StartRecall
				// throws.
				m_recallElements = null;
				UnlockAll();
			}
		}
	}
}
