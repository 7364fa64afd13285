/*
 * Models a SCPI status register per session: a prototype register holds the preset enable and
 * transition-filter values, and each session gets its own copy made from it and reached through
 * the base class's session lookup. Setting or clearing a condition bit pushes the changed bits
 * through each attached register's positive or negative transition filter into its latched event
 * register, and the summary is true when the event and enable registers share a set bit. When
 * global, every session copy shares one condition register with the prototype, so one change
 * reaches all sessions and notifications are fanned out to each; when local, each session keeps
 * its own condition value. Outer methods serialize on the base class's Lock, while the inner
 * registers guard their fields with the condition register's reader-writer lock.
 */
using System;
using System.Threading;
using System.Collections;

namespace Agilent.Cdf.Api.UI.Scpi
{
    public class ScpiStatusRegister : StatusRegister
    {
        /// <summary>
        /// Prototype register that session registers are cloned from. In the global case its
        /// condition register is the one shared by every session copy.
        /// </summary>
        private SimpleScpiStatusRegister m_register;
        /// <summary>
        /// Decides whether session copies share the prototype's condition register and whether
        /// DoNotify fans out to all sessions.
        /// </summary>
        private bool m_isGlobal = false;

        /// <summary>
        /// Creates a ScpiStatusRegister, typically to be passed to the StatusRegister's AddSubRegister or AddSummaryRegister methods.
        /// </summary>
        /// <param name="isGlobal">If type is ScpiRegisterType.Global, then state will be shared across all sessions on the instrument.
        /// Use local if it is expected that different values will be placed on the register for different sessions.</param>
        [Obsolete("Use scpiStatusSystem.CreateScpiStatusRegister.  Obsoleted 3/26/2007.")]
        public ScpiStatusRegister(bool isGlobal)
            : this(isGlobal, 0, 32767)
        {
        }

        /// <summary>
        /// Creates a ScpiStatusRegister, typically to be passed to the StatusRegister's AddSubRegister or AddSummaryRegister methods.
        /// </summary>
        /// <param name="isGlobal">If type is ScpiRegisterType.Global, then state will be shared across all sessions on the instrument.
        /// Use local if it is expected that different values will be placed on the register for different sessions.</param>
        /// <param name="presetNegativeTransitionFilter">Sets the initial value for the negative transition filter that should be displayed
        /// by the instrument when a session has not specified a negative transition mask, (or the session has been cleared.)</param>
        /// <param name="presetPositiveTransitionFilter">Sets the initial value for the positive transition filter that should be displayed
        /// by the instrument when a session has not specified a positive transition mask, (or the session has been cleared.)</param>
        [Obsolete("Use scpiStatusSystem.CreateScpiStatusRegister.  Obsoleted 3/26/2007.")]
        public ScpiStatusRegister(bool isGlobal,
        short presetNegativeTransitionFilter,
        short presetPositiveTransitionFilter)
            : this(isGlobal, unchecked((short)0x7FFF), presetNegativeTransitionFilter, presetPositiveTransitionFilter)
        {
        }

        /// <summary>
        /// Creates a ScpiStatusRegister
        /// </summary>
        /// <param name="isGlobal">If type is ScpiRegisterType.Global, then state will be shared across all sessions on the instrument.
        /// Use local if it is expected that different values will be placed on the register for different sessions.</param>
        /// <param name="presetEnableRegister">Sets the initial value for the event enable which should be displayed by the instrument when
        /// a session has not enabled specific bits in the status register (or the session has been cleared.)</param>
        /// <param name="presetNegativeTransitionFilter">Sets the initial value for the negative transition filter that should be displayed
        /// by the instrument when a session has not specified a negative transition mask, (or the session has been cleared.)</param>
        /// <param name="presetPositiveTransitionFilter">Sets the initial value for the positive transition filter that should be displayed
        /// by the instrument when a session has not specified a positive transition mask, (or the session has been cleared.)</param>
        internal ScpiStatusRegister(bool isGlobal, short presetEnableRegister,
            short presetNegativeTransitionFilter,
            short presetPositiveTransitionFilter)
        {
            // The two-argument overload reaches this constructor with an enable preset of 0x7FFF,
            // a negative filter of 0 and a positive filter of 0x7FFF, which covers bits 0 to 14,
            // the only bits SetConditionBit accepts.
            m_isGlobal = isGlobal;
            m_register = new SimpleScpiStatusRegister(presetEnableRegister,
                presetNegativeTransitionFilter, presetPositiveTransitionFilter);
        }

        /// <summary>
        /// Creates a copy of a ScpiStatusRegister, including the condition, event, enable registers, and transition filters.
        /// </summary>
        /// <param name="statusRegister">Register to copy from</param>
        [Obsolete("Use scpiStatusSystem.CreateScpiStatusRegister.  Obsoleted 3/26/2007.")]
        public ScpiStatusRegister(ScpiStatusRegister statusRegister)
        {
            // Passing false gives the copy its own condition register seeded with the source's
            // current condition value; enable, filters and presets are copied, while the copy's
            // event register starts at zero.
            m_register = new SimpleScpiStatusRegister(statusRegister.m_register, false);
            m_isGlobal = statusRegister.m_isGlobal;
        }

        internal bool IsGlobal
        {
            get
            {
                return m_isGlobal;
            }
        }

        /// <summary>
        /// Clones the prototype's current enable, filter and preset values. Passing m_isGlobal
        /// makes a global session share the prototype's condition register, so a condition change
        /// latches into every session at once; a local session gets an independent snapshot of the
        /// condition value.
        /// </summary>
        internal override Object CreateSessionSpecificObject()
        {
            SimpleScpiStatusRegister register = new SimpleScpiStatusRegister(m_register, m_isGlobal);
            return register;
        }

        /// <summary>
        /// Assumes the session data was produced by CreateSessionSpecificObject; any other type
        /// would fail the cast.
        /// </summary>
        private SimpleScpiStatusRegister LookupRegister(SessionId sessionId)
        {
            return (SimpleScpiStatusRegister)LookupSessionSpecificObject(sessionId);
        }

        internal virtual void Preset(SessionId sessionId)
        {
            // A null session presets every known session. The recursive calls wait on Lock again;
            // the Mutex returned by Lock lets its owning thread acquire it repeatedly, so this
            // does not block, and each acquisition is released in its own finally.
            if (sessionId == null)
            {
                Lock.WaitOne();
                try
                {
                    foreach (SessionId sid in SessionSpecificData.Keys)
                    {
                        Preset(sid);
                    }
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
            }
            else
            {
                Lock.WaitOne();
                try
                {
                    SimpleScpiStatusRegister register = LookupRegister(sessionId);
                    // Only the enable mask and transition filters go back to their presets;
                    // condition and event bits are kept.
                    register.Preset();
                    // The enable mask may have changed, which can flip the summary even though no
                    // event bit moved.
                    Notify(sessionId, false);
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
            }
        }

        internal override bool GetSummary(SessionId sessionId)
        {
            Lock.WaitOne();
            bool retval;
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                // True when the event and enable registers share a set bit.
                retval = register.GetSummary();
            }
            finally
            {
                Lock.ReleaseMutex();
            }
            return retval;
        }

        internal override void Clear(SessionId sessionId)
        {
            Lock.WaitOne();
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                // Zeroes only the event register. Notify receives true for clearInProgress, unlike
                // the other notifying paths.
                register.Clear();
                Notify(sessionId, true);
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        }

        internal short GetConditionStatus(SessionId sessionId)
        {
            Lock.WaitOne();
            short retval;
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                // In the global case this value is shared by all sessions, because they all read
                // the same condition register.
                retval = register.ConditionStatus;
            }
            finally
            {
                Lock.ReleaseMutex();
            }
            return retval;
        }

        internal short GetEventStatus(SessionId sessionId)
        {
            Lock.WaitOne();
            short retval;
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                // Reading the event register clears it, so the following Notify reports the
                // summary that may have dropped. Example: event 0x0005 and enable 0x0004 give a
                // true summary; this read returns 0x0005, leaves the event at 0, and the summary
                // becomes false.
                retval = register.EventStatus;
                Notify(sessionId, false);
            }
            finally
            {
                Lock.ReleaseMutex();
            }
            return retval;
        }

        internal short GetEventEnable(SessionId sessionId)
        {
            Lock.WaitOne();
            short retval;
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                retval = register.EventEnable;
            }
            finally
            {
                Lock.ReleaseMutex();
            }
            return retval;
        }

        internal void SetEventEnable(short enableMask, SessionId sessionId)
        {
            Lock.WaitOne();
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                // A new enable mask can change the summary without any event change, which is why
                // Notify follows.
                register.EventEnable = enableMask;
                Notify(sessionId, false);
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Changes the prototype only, so it affects sessions cloned afterwards and leaves existing
        /// sessions unchanged. The preset value restored by Preset is not altered.
        /// </summary>
        private short PowerUpEventEnable
        {
            get
            {
                return m_register.EventEnable;
            }
            set
            {
                m_register.EventEnable = value;
            }
        }

        internal short GetNegativeTransitionFilter(SessionId sessionId)
        {
            Lock.WaitOne();
            short retval;
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                retval = register.NegativeTransitionFilter;
            }
            finally
            {
                Lock.ReleaseMutex();
            }
            return retval;
        }

        internal void SetNegativeTransitionFilter(short filter, SessionId sessionId)
        {
            Lock.WaitOne();
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                // Filters act only on future transitions and do not alter latched event bits, so
                // no Notify is needed here.
                register.NegativeTransitionFilter = filter;
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Like PowerUpEventEnable, this reaches only sessions created after the change.
        /// </summary>
        private short PowerUpNegativeTransitionFilter
        {
            get
            {
                return m_register.NegativeTransitionFilter;
            }
            set
            {
                m_register.NegativeTransitionFilter = value;
            }
        }

        internal short GetPositiveTransitionFilter(SessionId sessionId)
        {
            Lock.WaitOne();
            short retval;
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                retval = register.PositiveTransitionFilter;
            }
            finally
            {
                Lock.ReleaseMutex();
            }
            return retval;
        }

        internal void SetPositiveTransitionFilter(short filter, SessionId sessionId)
        {
            Lock.WaitOne();
            try
            {
                SimpleScpiStatusRegister register = LookupRegister(sessionId);
                // No Notify here either; the new filter applies to the next condition change only.
                register.PositiveTransitionFilter = filter;
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Changes the prototype's positive filter for sessions cloned later.
        /// </summary>
        private short PowerUpPositiveTransitionFilter
        {
            get
            {
                return m_register.PositiveTransitionFilter;
            }
            set
            {
                m_register.PositiveTransitionFilter = value;
            }
        }

        /// <summary>
        /// A null session applies the change to all sessions. The prototype's condition changes too
        /// (shared when global), so later sessions start from its condition value.
        /// </summary>
        internal override void SetConditionBit(byte location, SessionId sessionId, bool clearInProgress)
        {
            // With a null session every session is updated. When global, the first iteration
            // changes the shared condition register, which latches into all attached registers;
            // later iterations find the bit already set, so SetBit returns false and they do not
            // notify again.
            if (sessionId == null)
            {
                Lock.WaitOne();
                try
                {
                    foreach (SessionId sid in SessionSpecificData.Keys)
                    {
                        SetConditionBit(location, sid, clearInProgress);
                    }

                    // When global and sessions exist, the prototype shares their condition
                    // register and has already changed. When local, or with no sessions, the
                    // prototype must be updated itself so later sessions start from this
                    // condition.
                    if (SessionSpecificData.Count == 0 || !m_isGlobal)
                    {
                        m_register.SetConditionBit(location, clearInProgress);
                    }
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
            }
            else
            {
                Lock.WaitOne();
                try
                {
                    SimpleScpiStatusRegister register = LookupRegister(sessionId);
                    // True only if some event register attached to this condition register
                    // changed; in the global case that can be another session's register.
                    if (register.SetConditionBit(location, clearInProgress))
                    {
                        Notify(sessionId, clearInProgress);
                    }
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
            }
        }

        internal override void ClearConditionBit(byte location, SessionId sessionId, bool clearInProgress)
        {
            // Mirrors SetConditionBit: each session is cleared in turn, and the same rules decide
            // whether the prototype is updated directly.
            if (sessionId == null)
            {
                Lock.WaitOne();
                try
                {
                    foreach (SessionId sid in SessionSpecificData.Keys)
                    {
                        ClearConditionBit(location, sid, clearInProgress);
                    }

                    if (SessionSpecificData.Count == 0 || !m_isGlobal)
                    {
                        m_register.ClearConditionBit(location, clearInProgress);
                    }
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
            }
            else
            {
                Lock.WaitOne();

                try
                {
                    SimpleScpiStatusRegister register = LookupRegister(sessionId);
                    // Falling condition bits pass through the negative transition filters; the
                    // result decides whether to notify.
                    if (register.ClearConditionBit(location, clearInProgress))
                    {
                        Notify(sessionId, clearInProgress);
                    }
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
            }
        }

        internal override void DoNotify(bool summaryState, SessionId sessionId, bool clearInProgress)
        {
            // With a shared condition register, any session's event register may have changed, so
            // each session is notified with its own recomputed summary; the summaryState argument
            // is not used on this branch. GetSummary takes Lock again, which the owning thread
            // already holds.
            if (m_isGlobal)
            {
                Lock.WaitOne();
                try
                {
                    foreach (SessionId sid in SessionSpecificData.Keys)
                    {
                        base.DoNotify(GetSummary(sid), sid, clearInProgress);
                    }
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
            }
            else
            {
                base.DoNotify(summaryState, sessionId, clearInProgress);
            }
        }

        /// <summary>
        /// Holds the condition, event, enable and filter values of one register. Instances sharing
        /// a ConditionRegister also share its reader-writer lock.
        /// </summary>
        private class SimpleScpiStatusRegister
        {
            /// <summary>
            /// Latched bits: raised only by OR in UpdateEventRegister and cleared by Clear or by
            /// reading EventStatus.
            /// </summary>
            private short m_eventRegister;
            private short m_enableRegister;

            /// <summary>
            /// Preset copies of the enable and filter values, which Preset restores.
            /// </summary>
            private short m_presetEnableRegister;
            private short m_negativeTransitionMask;
            private short m_presetNegativeTransitionMask;
            private short m_positiveTransitionMask;
            private short m_presetPositiveTransitionMask;

            /// <summary>
            /// Enable 0x7FFF, negative filter 0 and positive filter 0x7FFF: every usable bit
            /// latches on a rising edge and none on a falling edge.
            /// </summary>
            public SimpleScpiStatusRegister() :
                this(unchecked((short)0x7FFF), 0, unchecked((short)0x7FFF))
            {
            }

            /// <summary>
            /// The copy constructor also runs this initializer and then replaces the instance
            /// before registering.
            /// </summary>
            private ConditionRegister m_condRegister = new ConditionRegister(0);

            public SimpleScpiStatusRegister(short presetEnableRegister,
                short presetNegativeTransitionFilter,
                short presetPositiveTransitionFilter)
            {
                m_presetEnableRegister = presetEnableRegister;
                m_enableRegister = presetEnableRegister;
                m_presetNegativeTransitionMask = presetNegativeTransitionFilter;
                m_negativeTransitionMask = presetNegativeTransitionFilter;
                m_presetPositiveTransitionMask = presetPositiveTransitionFilter;
                m_positiveTransitionMask = presetPositiveTransitionFilter;

                // The condition register keeps only a weak reference, so it can push transitions
                // into this register without keeping it alive.
                m_condRegister.AddStatusRegister(this);
            }

            public SimpleScpiStatusRegister(SimpleScpiStatusRegister statusRegister, bool shareCondition)
            {
                m_enableRegister = statusRegister.m_enableRegister;
                m_negativeTransitionMask = statusRegister.m_negativeTransitionMask;
                m_positiveTransitionMask = statusRegister.m_positiveTransitionMask;

                m_presetEnableRegister = statusRegister.m_presetEnableRegister;
                m_presetNegativeTransitionMask = statusRegister.m_presetNegativeTransitionMask;
                m_presetPositiveTransitionMask = statusRegister.m_presetPositiveTransitionMask;
                if (shareCondition)
                {
                    // Shared case: this register and the source receive the same transitions and
                    // use the same lock.
                    m_condRegister = statusRegister.m_condRegister;
                }
                else
                {
                    // Independent case: the new condition register starts from the source's
                    // current value, with its own lock.
                    m_condRegister = new ConditionRegister(statusRegister.m_condRegister.Value);
                }
                m_condRegister.AddStatusRegister(this);
            }

            ~SimpleScpiStatusRegister()
            {
                // A short weak reference already returns null by the time the finalizer runs, so
                // this entry is removed through the null test, and that same test sweeps any other
                // collected registers.
                m_condRegister.RemoveStatusRegister(this);
            }

            public virtual short ConditionStatus
            {
                get
                {
                    // The lock belongs to the condition register, so every register sharing it
                    // contends on one lock, even for reads of its own fields.
                    m_condRegister.ConditionLock.AcquireReaderLock(Timeout.Infinite);
                    short retVal = m_condRegister.Value;
                    m_condRegister.ConditionLock.ReleaseReaderLock();
                    return retVal;
                }
            }

            public virtual short EventStatus
            {
                get
                {
                    m_condRegister.ConditionLock.AcquireReaderLock(Timeout.Infinite);
                    short retVal = m_eventRegister;
                    m_condRegister.ConditionLock.ReleaseReaderLock();
                    // The reader lock is released before Clear takes the writer lock, because
                    // ReaderWriterLock does not let a thread that holds a reader lock acquire the
                    // writer lock directly.
                    Clear();
                    return retVal;
                }
            }

            public virtual short EventEnable
            {
                get
                {
                    m_condRegister.ConditionLock.AcquireReaderLock(Timeout.Infinite);
                    short retVal = m_enableRegister;
                    m_condRegister.ConditionLock.ReleaseReaderLock();
                    return retVal;
                }

                set
                {
                    m_condRegister.ConditionLock.AcquireWriterLock(Timeout.Infinite);
                    m_enableRegister = value;
                    m_condRegister.ConditionLock.ReleaseWriterLock();
                }
            }

            public virtual short NegativeTransitionFilter
            {
                get
                {
                    m_condRegister.ConditionLock.AcquireReaderLock(Timeout.Infinite);
                    short retVal = m_negativeTransitionMask;
                    m_condRegister.ConditionLock.ReleaseReaderLock();
                    return retVal;
                }

                set
                {
                    m_condRegister.ConditionLock.AcquireWriterLock(Timeout.Infinite);
                    m_negativeTransitionMask = value;
                    m_condRegister.ConditionLock.ReleaseWriterLock();
                }
            }

            public virtual short PositiveTransitionFilter
            {
                get
                {
                    m_condRegister.ConditionLock.AcquireReaderLock(Timeout.Infinite);
                    short retVal = m_positiveTransitionMask;
                    m_condRegister.ConditionLock.ReleaseReaderLock();
                    return retVal;
                }

                set
                {
                    m_condRegister.ConditionLock.AcquireWriterLock(Timeout.Infinite);
                    m_positiveTransitionMask = value;
                    m_condRegister.ConditionLock.ReleaseWriterLock();
                }
            }

            public bool SetConditionBit(byte location, bool clearInProgress)
            {
                // Only bits 0 to 14 are accepted, which keeps changes out of bit 15, the sign bit
                // of a short.
                if (location > 14)
                {
                    throw new ArgumentException("Only bits 0-14 can be set.");
                }

                bool retVal = true;
                m_condRegister.ConditionLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    // SetBit latches events into every attached register while this writer lock is
                    // held, which is why UpdateEventRegister takes no lock of its own.
                    retVal = m_condRegister.SetBit(location, clearInProgress);
                }
                finally
                {
                    m_condRegister.ConditionLock.ReleaseWriterLock();
                }

                return retVal;
            }

            public bool ClearConditionBit(byte location, bool clearInProgress)
            {
                if (location > 14)
                {
                    throw new ArgumentException("Only bits 0-14 can be set.");
                }

                bool retVal = true;
                m_condRegister.ConditionLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    retVal = m_condRegister.ClearBit(location, clearInProgress);
                }
                finally
                {
                    m_condRegister.ConditionLock.ReleaseWriterLock();
                }

                return retVal;
            }

            /// <summary>
            /// Example: a positive transition of 0x0004 with a positive filter of 0x7FFF ORs 0x0004
            /// into the event register and returns true; with filter bit 2 clear nothing latches
            /// and the result is false.
            /// </summary>
            public bool UpdateEventRegister(short conditionTransition, bool isPositiveTransition)
            {
                short previous = m_eventRegister;
                if (isPositiveTransition)
                {
                    m_eventRegister |= (short)(m_positiveTransitionMask & conditionTransition);
                }
                else
                {
                    m_eventRegister |= (short)(m_negativeTransitionMask & conditionTransition);
                }
                return (previous != m_eventRegister);
            }

            public void Clear()
            {
                m_condRegister.ConditionLock.AcquireWriterLock(Timeout.Infinite);
                m_eventRegister = 0;
                m_condRegister.ConditionLock.ReleaseWriterLock();
            }

            public virtual void Preset()
            {
                m_condRegister.ConditionLock.AcquireWriterLock(Timeout.Infinite);
                // Condition and event bits are left as they are; only the configurable masks are
                // reset.
                m_enableRegister = m_presetEnableRegister;
                m_positiveTransitionMask = m_presetPositiveTransitionMask;
                m_negativeTransitionMask = m_presetNegativeTransitionMask;
                m_condRegister.ConditionLock.ReleaseWriterLock();
            }

            public bool GetSummary()
            {
                m_condRegister.ConditionLock.AcquireReaderLock(Timeout.Infinite);
                // Example: event 0x0006 and enable 0x0004 give 0x0004, so the summary is true;
                // with enable 0x0001 it is false.
                bool retVal = ((m_eventRegister & m_enableRegister) != 0);
                m_condRegister.ConditionLock.ReleaseReaderLock();
                return retVal;
            }

            /// <summary>
            /// Owns the condition value, the lock shared by its registers, and the set of registers
            /// notified when a bit changes.
            /// </summary>
            private class ConditionRegister
            {
                public ConditionRegister(short val)
                {
                    m_val = val;
                    m_lock = new ReaderWriterLock();
                }

                public void AddStatusRegister(SimpleScpiStatusRegister statusRegister)
                {
                    lock (m_statusRegisters)
                    {
                        // The Hashtable is used as a set with null values; each new WeakReference
                        // is a distinct key.
                        m_statusRegisters.Add(new WeakReference(statusRegister), null);
                    }
                }

                public void RemoveStatusRegister(SimpleScpiStatusRegister statusRegister)
                {
                    lock (m_statusRegisters)
                    {
                        ArrayList stale = new ArrayList();
                        foreach (WeakReference entry in m_statusRegisters.Keys)
                        {
                            object target = entry.Target;
                            if (target == null || target == statusRegister)
                            {
                                stale.Add(entry);
                            }
                        }
                        foreach (WeakReference entry in stale)
                        {
                            m_statusRegisters.Remove(entry);
                        }
                    }
                }

                public short Value
                {
                    get
                    {
                        return m_val;
                    }
                }

                public bool SetBit(short location, bool clearInProgress)
                {
                    // Example: m_val 0x0003 with location 2 gives newVal 0x0007 and newBits
                    // 0x0004. If the bit is already set, newVal equals m_val and nothing happens.
                    short newVal = (short)(m_val | (1 << location));
                    short newBits = (short)(newVal & ~m_val);
                    bool retVal = false;
                    if (newVal != m_val)
                    {
                        m_val = newVal;
                        // During a clear the condition still changes, but no event bit is latched
                        // in any register.
                        if (!clearInProgress)
                        {
                            lock (m_statusRegisters)
                            {
                                foreach (WeakReference entry in m_statusRegisters.Keys)
                                {
                                    SimpleScpiStatusRegister reg = entry.Target as SimpleScpiStatusRegister;
                                    if (reg != null)
                                    {
                                        // UpdateEventRegister is called before the OR, so every
                                        // attached register is updated even after one has already
                                        // reported a change.
                                        retVal = reg.UpdateEventRegister(newBits, true) || retVal;
                                    }
                                }
                            }
                        }
                    }

                    return retVal;
                }

                public bool ClearBit(short location, bool clearInProgress)
                {
                    // Example: m_val 0x0007 with location 1 gives newVal 0x0005 and newBits
                    // 0x0002, the bit that fell from 1 to 0, which the negative filters then
                    // screen.
                    short newVal = (short)(m_val & ~(1 << location));
                    short newBits = (short)(~newVal & m_val);
                    bool retVal = false;
                    if (newVal != m_val)
                    {
                        m_val = newVal;
                        if (!clearInProgress)
                        {
                            lock (m_statusRegisters)
                            {
                                foreach (WeakReference entry in m_statusRegisters.Keys)
                                {
                                    SimpleScpiStatusRegister reg = entry.Target as SimpleScpiStatusRegister;
                                    if (reg != null)
                                    {
                                        retVal = reg.UpdateEventRegister(newBits, false) || retVal;
                                    }
                                }
                            }
                        }
                    }

                    return retVal;
                }

                public ReaderWriterLock ConditionLock
                {
                    get
                    {
                        return m_lock;
                    }
                }

                private short m_val;
                private ReaderWriterLock m_lock;
                /// <summary>
                /// Keys are weak references to attached registers, guarded by locking the table
                /// itself rather than the reader-writer lock.
                /// </summary>
                private Hashtable m_statusRegisters = new Hashtable();
            }
        }
    }
}
