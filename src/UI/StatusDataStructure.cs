using System;
using System.Collections;
using System.Threading;

namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// Represents a status data structure, which is an object that contains all conditions for a particular
    /// entity that reports status.
    /// </summary>
    public class StatusDataStructure : IDisposable
    {
        /// <summary>
        /// Keeps track of the attached summary registers
        /// </summary>
        Hashtable m_summaryRegisters;
        /// <summary>
        /// Keeps information about each session.
        /// </summary>
        Hashtable m_sessionSpecificData;

        /// <summary>
        /// Flag to track whether Dispose has been called.
        /// </summary>
        bool m_disposed;

        /// <summary>
        /// Provides a locking mechanism for status registers shared across all session ids.
        /// </summary>
        Mutex m_mutex;

        /// <summary>
        /// Gets the lock that can be used to lock this status data structure.
        /// </summary>
        internal Mutex Lock
        {
            get
            {
                if (m_disposed)
                    throw new ObjectDisposedException("StatusDataStructure");
                return m_mutex;
            }
        }

        /// <summary>
        /// Gets the summary registers attached to this object.  This hashtable is keyed by the register
        /// type.  The values are summary bit objects.
        /// </summary>
        internal Hashtable SummaryRegisters
        {
            get
            {
                if (m_disposed)
                    throw new ObjectDisposedException("StatusDataStructure");
                return m_summaryRegisters;
            }
        }


        /// <summary>
        /// Gets the session specific data, a hash table that keeps track of each session's location in the status
        /// data structure.  Keyed by session id.  Values are objects that are specific to the 
        /// SatusDataStructure type.
        /// </summary>
        internal Hashtable SessionSpecificData
        {
            get
            {
                if (m_disposed)
                    throw new ObjectDisposedException("StatusDataStructure");
                return m_sessionSpecificData;
            }
        }

        /// <summary>
        /// Instantiates an instance of this status data structure.
        /// </summary>
        internal StatusDataStructure()
        {
            // Both tables are synchronized wrappers, yet compound steps such as check-then-add
            // still run under the mutex so that no other thread slips in between them.
            m_summaryRegisters = Hashtable.Synchronized(new Hashtable());
            m_sessionSpecificData = Hashtable.Synchronized(new Hashtable());
            // The mutex starts unowned; every method that takes it releases it in a finally block
            // so that an exception cannot leave it held.
            m_mutex = new Mutex(false);
        }


        /// <summary>
        /// Implements <see href="IDisposable.Dispose">IDisposable.Dispose</see>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Releases all resources used by this hierarchy.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The mutex is closed only on an explicit Dispose; the finalizer just marks the
                // object disposed because the mutex may already have been finalized.
                m_mutex.Close();
            }
            // Once this is set, every public and internal entry point throws
            // ObjectDisposedException.
            m_disposed = true;
        }


        /// <summary>
        /// Finalizer.
        /// </summary>
        ~StatusDataStructure()
        {
            Dispose(false);
        }

        /// <summary>
        /// Attaches a summary register to this status data structure.
        /// </summary>
        /// <param name="summaryRegister">The summary register to attach.</param>
        /// <param name="location">The summary bit position.</param>
        /// <exception cref="ArgumentException">A summary register with that location is already defined</exception>
        public virtual void Attach(StatusRegister summaryRegister, byte location)
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");

            if (summaryRegister == null)
            {
                throw new ArgumentNullException("summaryRegister");
            }

            m_mutex.WaitOne();
            try
            {
                // The table is keyed by the register itself, so one register can be attached only
                // once whatever location is passed.
                if (m_summaryRegisters.Contains(summaryRegister))
                {
                    throw new ArgumentException("Summary Register with the specified bit is already registered.");
                }

                // A register that already holds per-session state is refused, so every register
                // must be attached before any I/O session is added.
                if (summaryRegister.SessionSpecificData.Count != 0)
                {
                    throw new InvalidOperationException("Cannot add status registers after I/O sessions have " +
                        "been established to the status system");
                }

                // keep track of the bit that is connected to this register.
                m_summaryRegisters.Add(summaryRegister, new SummaryBit(summaryRegister, location));

            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Detaches a summary register from this <see cref="StatusDataStructure" />.
        /// </summary>
        /// <param name="summaryRegister">The <see cref="StatusRegister"/> to detach from this <see cref="StatusDataStructure" />.</param>
        [Obsolete("CDF does not support detaching registers.  Obsoleted 3/26/2007.", false)]
        public virtual void Detach(StatusRegister summaryRegister)
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");

            SummaryBit bit;
            m_mutex.WaitOne();
            try
            {
                // The bit is read under the lock, but its register is cleared after the lock is
                // released so that no lock is held while the register runs its own locking code.
                bit = (SummaryBit)m_summaryRegisters[summaryRegister];
                m_summaryRegisters.Remove(summaryRegister);
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
            // A null session id asks the register to clear the bit for every session it knows.
            bit.Clear(null, false);

        }


        /// <summary>
        /// Notifies this status data structure that a summary bit may have been changed.
        /// </summary>
        /// <param name="summaryState"><see langword="true"/> if the summary bit sets; otherwise <see langword="false"/> if the bit clears.</param>
        /// <param name="sessionId">The session id associated with the I/O session that caused this summary signal to change.
        /// </param>
        /// <param name="clearInProgress">If <see langword="true"/>then the instrument is clearing all conditions as a side effect
        /// of another operation (such as a *cls) and is giving all connected registers the chance to refresh their
        /// state in a consistent manner.  Should abort as much work as possible when <see langword="true"/>.</param>
        /// <exception cref="System.InvalidOperationException">A summary bit has already been added at the
        /// specified bit location or no session has been created by the
        /// <see cref="IOFactory.InitializeIO"/> method.</exception>
        internal virtual void DoNotify(bool summaryState, SessionId sessionId, bool clearInProgress)
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");

            // The mutex is a Mutex and so can be re-entered by the same thread, which lets Notify
            // call this while already holding it.
            m_mutex.WaitOne();
            try
            {
                if (summaryState)
                {
                    {
                        // all registers affected by summary bit change
                        // must be notified
                        foreach (SummaryBit summaryBit in this.SummaryRegisters.Values)
                        {
                            try
                            {
                                // An ArgumentException here means the register no longer knows
                                // this session; it is swallowed so the remaining registers are
                                // still updated.
                                summaryBit.Set(sessionId, clearInProgress);
                            }
                            catch (ArgumentException)
                            {
                                // This is just telling the GpibStatusByte to forget about this session because we've internally
                                // removed the session id from the status register.  This was necessary because stream.cs
                                // can't really know about which sessionids are linked to which gpib status bytes, since ioFactory.cs
                                // handles that.
                            }
                        }
                    }
                }
                else
                {
                    {
                        // all registers affected by summary bit change
                        // must be notified
                        foreach (SummaryBit summaryBit in this.SummaryRegisters.Values)
                        {
                            try
                            {
                                summaryBit.Clear(sessionId, clearInProgress);
                            }
                            catch (ArgumentException)
                            {
                                // This is just telling the GpibStatusByte to forget about this session because we've internally
                                // removed the session id from the status register.  This was necessary because stream.cs
                                // can't really know about which sessionids are linked to which gpib status bytes, since ioFactory.cs
                                // handles that.
                            }
                        }
                    }
                }
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Notifies this status data structure that a summary bit may have been changed.
        /// </summary>
        /// <param name="sessionId">The session id associated with the I/O session that caused this summary signal to change.</param>
        /// <param name="clearInProgress">If <see langword="true"/>then the instrument is clearing all conditions as a side effect
        /// of another operation (such as a *cls) and is giving all connected registers the chance to refresh their
        /// state in a consistent manner.  Should abort as much work as possible when <see langword="true"/>.</param>
        /// <exception cref="System.InvalidOperationException">A summary bit has already been added at the
        /// specified bit location or no session has been created by the
        /// <see cref="IOFactory.InitializeIO"/> method.</exception>
        internal void Notify(SessionId sessionId, bool clearInProgress)
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");

            m_mutex.WaitOne();
            try
            {
                // The summary is computed and pushed while the lock is held, so no other change
                // can land between reading the state and rippling it.
                DoNotify(GetSummary(sessionId), sessionId, clearInProgress);
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Retrieves the current summary value for the specific session id.
        /// </summary>
        /// <returns><see langword="true"/> if the summary bit is <see langword="true"/>.</returns>
        /// <param name="sessionId">The session for which to return the summary bit value.  If this is <see langword="null"/>
        /// then this object returns the the most generic view of the summary bit ignoring any special
        /// treatment of session id 0 which is generally does not act as a queue summary bit.</param>
        /// <exception cref="ObjectDisposedException">this object has been disposed.</exception>
        internal virtual bool GetSummary(SessionId sessionId)
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");

            // The base structure has no conditions of its own, so its summary is always false;
            // derived types override this.
            return false;
        }


        /// <summary>
        /// Clears the status structure, usually in response to a CLS command from the programming
        /// interface.
        /// </summary>
        /// <param name="sessionId">The session for which to reset the conditions.  If <see langword="null"/> then the session id
        /// is ignored causing all session status to reset to generic values.</param>
        /// <exception cref="ObjectDisposedException">this object has been disposed.</exception>
        internal virtual void Clear(SessionId sessionId)
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");
        }


        /// <summary>
        /// Adds the specified session id to the status system.
        /// </summary>
        /// <param name="sessionId">The session id of the session to save information about in the status system.</param>
        internal virtual void AddSessionId(SessionId sessionId)
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");

            m_mutex.WaitOne();
            try
            {
                // Sessions are keyed by their base session id, so decorated ids that share a base
                // map to one entry and a second add throws.
                if (m_sessionSpecificData.ContainsKey(sessionId.BaseSessionId))
                {
                    throw new ArgumentException("Session already registered.");
                }
                m_sessionSpecificData.Add(sessionId.BaseSessionId, CreateSessionSpecificObject());
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Removes information about this session from this status data structure.
        /// </summary>
        /// <param name="sessionId">The session to remove information about.</param>
        /// <exception cref="ObjectDisposedException">this object has been disposed.</exception>
        internal virtual void RemoveSessionId(SessionId sessionId)
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");

            m_mutex.WaitOne();
            try
            {
                // Keyed by the base session id, as in AddSessionId and LookupSessionSpecificObject.
                m_sessionSpecificData.Remove(sessionId.BaseSessionId);
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// This provides a lookup mechanism to find the session specific object that is used by this
        /// status data structure to store session specific state.
        /// </summary>
        /// <param name="sessionId">The session id to find the object for.</param>
        /// <returns>The session specific object.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="sessionId"/> is <see langword="null"/>.</exception>
        /// <exception cref="ObjectDisposedException">this object has been disposed.</exception>
        internal object LookupSessionSpecificObject(SessionId sessionId)
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");

            if (sessionId == null)
            {
                throw new ArgumentNullException("sessionId");
            }

            object specificObject = null;

            m_mutex.WaitOne();
            try
            {
                // A missing key yields null from the Hashtable rather than throwing, which is
                // turned into an ArgumentException below.
                specificObject = SessionSpecificData[sessionId.BaseSessionId];
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }


            if (specificObject == null)
            {
                throw new ArgumentException("This session " + sessionId.ToString() + " not registered.");
            }

            return specificObject;
        }

        /// <summary>
        /// Creates a session specific object that will be stored in the <see cref="SessionSpecificData" />
        /// hashtable.
        /// </summary>
        /// <returns>The object to associate with this session.</returns>
        /// <exception cref="ObjectDisposedException">this object has been disposed.</exception>
        internal virtual object CreateSessionSpecificObject()
        {
            if (m_disposed)
                throw new ObjectDisposedException("StatusDataStructure");

            // The base type stores a fresh structure per session; derived types return their own
            // per-session state object.
            return new StatusDataStructure();
        }

        /// <summary>
        /// Links an attached summary register to the condition bit that this status data structure
        /// sets or clears in it.
        /// </summary>
        class SummaryBit
        {
            // the attached summary register
            StatusRegister m_register;
            // the bit in the instrument that we are monitoring.
            byte m_bit;

            /// <summary>
            /// Construct a new summary bit
            /// </summary>
            /// <param name="summaryRegister">The parent register to set this bit in.</param>
            /// <param name="bit">The bit to set or clear.</param>
            public SummaryBit(StatusRegister summaryRegister, byte bit)
            {
                // save state
                m_bit = bit;
                // The location is not checked here; the register checks its range when the bit is
                // set or cleared.
                m_register = summaryRegister;
            }

            /// <summary>
            /// Sets the condition that this summary bit represents.
            /// </summary>
            /// <param name="sessionId">The session for which to set the summary bit.</param>
            /// <param name="clearInProgress">If  <see langword="true"/> then the instrument is clearing all conditions as a side effect
        /// of another operation (such as a *cls) and is giving all connected registers the chance to refresh their
        /// state in a consistent manner.  Should abort as much work as possible when <see langword="true"/>.</param>
            public void Set(SessionId sessionId, bool clearInProgress)
            {
                // cause register to ripple
                m_register.SetConditionBit(m_bit, sessionId, clearInProgress);
            }

            /// <summary>
            /// Clears the condition that this summary bit represents.
            /// </summary>
            /// <param name="sessionId">The session id for which to clear the summary bit.</param>
            public void Clear(SessionId sessionId, bool clearInProgress)
            {
                // cause register to ripple
                m_register.ClearConditionBit(m_bit, sessionId, clearInProgress);
            }
        }
    }
}
