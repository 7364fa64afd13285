/*
 * Keeps an IEEE-488 style status model: a status byte, a Standard Event Status Register linked to
 * it, and any other status structures added later, each told about every session. Status items
 * that arrive through Enqueue are looked up in a map from status numbers to register bit actions,
 * and the action sets, clears or pulses that bit. Sessions must first go through
 * InternalAddSessionId, because the per-session helpers read their dictionaries by indexer, keyed
 * on the base session id. Calls that start and complete overlapped operations move a counter whose
 * 0↔1 transitions reset and set a no-operation-pending event. The operation-complete active state
 * publishes OperationComplete once that counter is zero, and one lock object guards all of the
 * shared dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.Scpi
{
	public class GpibStatusSystem:StatusSystem, IDisposable
	{
		/// <summary>
		/// Status byte passed to the constructor; it is the first entry in m_statusRegisters.
		/// </summary>
		private GpibStatusByte m_gpibStatusByte;
		/// <summary>
		/// Created by the constructor, added second to m_statusRegisters and attached to bit 5 of
		/// the status byte.
		/// </summary>
		private ScpiStatusRegister m_standardEventStatusRegister;
		/// <summary>
		/// Every StatusDataStructure in the order added: the status byte, then the SESR, then any
		/// added through AddStatusDataStructure. Session add and remove and ClearStatus walk it in
		/// that order.
		/// </summary>
		private ArrayList m_statusRegisters;
		/// <summary>
		/// Set to true by the constructor. While it is true, PowerOnStatusClear clears all
		/// structures and zeroes both enable masks.
		/// </summary>
		private bool m_powerOnStatusClear;
		/// <summary>
		/// Maps a status number to its register bit action. Entries can only be added, and
		/// Dictionary.Add throws on a duplicate key, so each status number can be defined once.
		/// </summary>
		private Dictionary<Enum, StatusRegisterAction> m_mappedStatusBits;
		/// <summary>
		/// Single lock for the map and the four per-session dictionaries. Monitor locks are
		/// reentrant, so helpers that lock again while the caller already holds the lock do not
		/// deadlock.
		/// </summary>
		private object m_syncRoot = new object();
		private object SyncRoot
		{
			get
			{
				return m_syncRoot;
			}
		}
        private bool m_disposed;
        /// <summary>
        /// Per base session; signaled while no overlapped operation is outstanding. It is created
        /// signaled.
        /// </summary>
        private IDictionary<SessionId, AgilentManualResetEvent> m_noOperationPendingFlag;
        /// <summary>
        /// Per base session; DeviceClearHandler sets and then resets it, releasing threads already
        /// blocked in WaitForAllOperationsToComplete.
        /// </summary>
        private IDictionary<SessionId, AgilentManualResetEvent> m_exitOperationCompleteActiveState;
        /// <summary>
        /// Per base session; number of overlapped operations started but not yet completed.
        /// </summary>
        private IDictionary<SessionId, int> m_overlappedOperations;
        /// <summary>
        /// Per base session; true while operation complete has been requested but OperationComplete
        /// has not yet been published or dropped.
        /// </summary>
        private IDictionary<SessionId, bool> m_operationCompleteActiveState;

        /// <summary>
        /// Returns the list object itself, so callers see structures added later.
        /// </summary>
        internal ICollection StatusDataStructures
        {
            get
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException("GpibStatusSystem");
                }

                return m_statusRegisters;
            }
        }


		public bool PowerOnStatusClearFlag
		{
			get
			{
                if (m_disposed)
                {
                    throw new ObjectDisposedException("GpibStatusSystem");
                }

                return m_powerOnStatusClear;
			}
            set
            {
                if (m_disposed)
                {
                    throw new ObjectDisposedException("GpibStatusSystem");
                }

                m_powerOnStatusClear = value; 
            }
        }

		/// <summary>
		/// Delegates to the other constructor with a new status byte.
		/// </summary>
		[Obsolete("Use the ScpiStatusSystem() constructor.  Obsoleted 3/26/2007.")]
		public GpibStatusSystem():this(new GpibStatusByte())
		{}

		[Obsolete("Use the ScpiStatusSystem() constructor.  Obsoleted 3/26/2007.")]
		public GpibStatusSystem(GpibStatusByte status)
		{
			m_powerOnStatusClear = true;
			m_statusRegisters = new ArrayList();
			m_mappedStatusBits = new Dictionary<Enum, StatusRegisterAction>();

			m_gpibStatusByte = status;
			// Added first, so it is the first structure to receive session ids and clears.
			this.AddStatusDataStructure(m_gpibStatusByte);

			m_noOperationPendingFlag = new Dictionary<SessionId, AgilentManualResetEvent>();
			m_exitOperationCompleteActiveState = new Dictionary<SessionId, AgilentManualResetEvent>();
			m_overlappedOperations = new Dictionary<SessionId, int>();
			m_operationCompleteActiveState = new Dictionary<SessionId, bool>();

			m_standardEventStatusRegister = new ScpiStatusRegister(false, (short)0x00, (short)0, (short)0x7fff);
			this.AddStatusDataStructure(m_standardEventStatusRegister);
			// The GpibStatusByte property is used here while m_disposed is still false, so its
			// guard passes.
			m_standardEventStatusRegister.Attach(this.GpibStatusByte, (byte)5);
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        /// <summary>
        /// Only the SESR is disposed, and only on the explicit Dispose path. Either path sets
        /// m_disposed, after which every guarded member throws ObjectDisposedException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && m_standardEventStatusRegister != null)
            {
                m_standardEventStatusRegister.Dispose();
            }
            m_disposed = true;
        }

        ~GpibStatusSystem()
        {
            Dispose(false);
        }


		internal override void InternalAddSessionId(SessionId sessionId)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            // An ArgumentException from any structure is held back. The loop still reaches every
            // structure, and the per-session entries are created before the exception is rethrown.
            ArgumentException delayed = null;

			foreach (StatusDataStructure status in m_statusRegisters)
			{
                try
                {
                    status.AddSessionId(sessionId);
                }
                catch (ArgumentException excep)
                {
                    // This is most likely because multiple base SessionIds are being
                    // added, because Agent Lib requests the scpi base session per engine
                    // and the CDF typically requests one base per engine per language.
                    // So to be safe... even if the subsystems don't throw,
                    // we don't want to continue initialization of the new SessionId.
                    delayed = excep;
                }
            }

            lock (SyncRoot)
            {
                // Entries are keyed on BaseSessionId, and Dictionary.Add throws ArgumentException
                // if that base is already present, before the held exception is rethrown. Start
                // values: event signaled (nothing pending), exit event unsignaled, count 0,
                // operation complete inactive.
                m_noOperationPendingFlag.Add(sessionId.BaseSessionId, new AgilentManualResetEvent(true));
				m_exitOperationCompleteActiveState.Add(sessionId.BaseSessionId, new AgilentManualResetEvent(false));
				m_overlappedOperations.Add(sessionId.BaseSessionId, 0);
				m_operationCompleteActiveState.Add(sessionId.BaseSessionId, false);

                if (delayed != null)
                {
                    throw delayed;
                }
			}
		}

		internal override void InternalRemoveSessionId(SessionId sessionId)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            // Structures receive the base session id here, while add passed the full session id.
            // Dictionary.Remove on a missing key returns false instead of throwing.
            foreach (StatusDataStructure status in m_statusRegisters)
            {
                status.RemoveSessionId(sessionId.BaseSessionId);
            }

            lock (SyncRoot)
            {
                m_noOperationPendingFlag.Remove(sessionId.BaseSessionId);
                m_exitOperationCompleteActiveState.Remove(sessionId.BaseSessionId);
                m_overlappedOperations.Remove(sessionId.BaseSessionId);
                m_operationCompleteActiveState.Remove(sessionId.BaseSessionId);
            }
		}


		/// <summary>
		/// Register an action to perform for a given instrument status number and 
		/// status register, bit location, and action
		/// </summary>
		/// <param name="instrumentStatusNumber"></param>
		/// <param name="statusRegister"></param>
		/// <param name="bitLocation"></param>
		/// <param name="bitAction"></param>
        public void DefineBitAction(Enum instrumentStatusNumber, StatusRegister statusRegister,
			byte bitLocation, BitAction bitAction)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            // The StatusRegisterAction constructor checks the bit range before Add runs. A
            // duplicate status number throws ArgumentException, and a null one throws
            // ArgumentNullException. Enum keys are equal only when both type and value match, so
            // the same numeric value in two enum types gives two separate keys.
            lock(SyncRoot)
			{
				m_mappedStatusBits.Add(instrumentStatusNumber, 
					new StatusRegisterAction(statusRegister, bitLocation, bitAction));
			}
		}

		/// <summary>
		/// Register an action to perform for a given instrument error number and 
		/// status register, bit location, and action
		/// </summary>
		/// <param name="errorNumber"></param>
		/// <param name="statusRegister"></param>
		/// <param name="bitLocation"></param>
		/// <param name="bitAction"></param>
		[Obsolete("Use DefineBitAction instead. Obsoleted 4/11/2007", false)]
		public void Register(int errorNumber, StatusRegister statusRegister, 
			byte bitLocation, BitAction bitAction)
		{
			// The key is stored as ScpiStatusNumber. A later lookup matches only when the item's
			// StatusNumber is that enum type with the same value.
			this.DefineBitAction((ScpiStatusNumber)errorNumber, statusRegister, 
				bitLocation, bitAction);
		}

		/// <summary>
		/// Deregister an existing action to perform for a given instrument error number
		/// </summary>
		/// <param name="errorNumber"></param>
		[Obsolete("There is no mechanism for de-registering BitAction's anymore.  Obsoleted 4/11/2007", true)]
		public void Deregister(int errorNumber)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            // Always throws once past the dispose check. The error-level Obsolete attribute
            // already stops callers from compiling.
            throw new NotSupportedException("There is no mechanism for de-registering BitAction's anymore.  Obsoleted 4/11/2007");
		}

		/// <summary>
		/// Perform the bit action mapped to the status information.
		/// </summary>
		/// <param name="errorInformation"></param>
		/// <param name="sessionId"></param>
        internal override void Enqueue(StatusQueueItem errorInformation, SessionId sessionId)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            // Runs only the mapped action; PerformSesrBitAction is not called from here.
            PerformBitAction(errorInformation, sessionId);
        }

		/// <summary>
		/// Standard Event Status Register has special status rules
		/// </summary>
		/// <param name="errorInformation"></param>
		/// <param name="sessionId"></param>
        internal void PerformSesrBitAction(StatusQueueItem errorInformation, SessionId sessionId)
		{
            // CategorizeStatus is inherited. Each category pulses one SESR condition bit, setting
            // it and then clearing it, from bit 7 for PowerOn down to bit 0 for OperationComplete.
            // For example, an ExecutionError item pulses bit 4.
            InstrumentErrorCategory statusNumberCategory = CategorizeStatus(errorInformation.StatusId);
            
            switch (statusNumberCategory)
            {
                case InstrumentErrorCategory.PowerOn:
                    m_standardEventStatusRegister.SetConditionBit(7, sessionId, false);
                    m_standardEventStatusRegister.ClearConditionBit(7, sessionId, false);
                    break;
                case InstrumentErrorCategory.UserRequest:
                    m_standardEventStatusRegister.SetConditionBit(6, sessionId, false);
                    m_standardEventStatusRegister.ClearConditionBit(6, sessionId, false);
                    break;
                case InstrumentErrorCategory.CommandError:
                    m_standardEventStatusRegister.SetConditionBit(5, sessionId, false);
                    m_standardEventStatusRegister.ClearConditionBit(5, sessionId, false);
                    break;
                case InstrumentErrorCategory.ExecutionError:
                    m_standardEventStatusRegister.SetConditionBit(4, sessionId, false);
                    m_standardEventStatusRegister.ClearConditionBit(4, sessionId, false);
                    break;
                case InstrumentErrorCategory.DeviceDependentError:
                    m_standardEventStatusRegister.SetConditionBit(3, sessionId, false);
                    m_standardEventStatusRegister.ClearConditionBit(3, sessionId, false);
                    break;
                case InstrumentErrorCategory.QueryError:
                    m_standardEventStatusRegister.SetConditionBit(2, sessionId, false);
                    m_standardEventStatusRegister.ClearConditionBit(2, sessionId, false);
                    break;
                case InstrumentErrorCategory.RequestControl:
                    m_standardEventStatusRegister.SetConditionBit(1, sessionId, false);
                    m_standardEventStatusRegister.ClearConditionBit(1, sessionId, false);
                    break;
                case InstrumentErrorCategory.OperationComplete:
                    m_standardEventStatusRegister.SetConditionBit(0, sessionId, false);
                    m_standardEventStatusRegister.ClearConditionBit(0, sessionId, false);
                    break;
                // Any category value without a case throws instead of being ignored.
                default:
                    throw new InvalidOperationException("Unknown value for InstrumentErrorCategory enum: " +
                        statusNumberCategory);
            }
		}

		/// <summary>
		/// Perform the action of setting the bit location corresponding to the
		/// status key if it exists.
		/// </summary>
		/// <param name="errorInformation"></param>
		/// <param name="sessionId"></param>
        internal void PerformBitAction(StatusQueueItem errorInformation, SessionId sessionId)
		{
			StatusRegisterAction action = null;
			bool success;
			// The lock covers only the lookup; the register calls that follow run outside it. A
			// status number with no mapping does nothing.
			lock(SyncRoot)
			{
				success = m_mappedStatusBits.TryGetValue(errorInformation.StatusNumber, out action);
			}
			if (success)
			{
				switch (action.Action)
				{
                    case BitAction.Set:
						action.Register.SetConditionBit(action.Location, sessionId, false);
						break;
                    case BitAction.Clear:
						action.Register.ClearConditionBit(action.Location, sessionId, false);
						break;
                    // Pulse sets and then clears the bit, so it ends cleared, as it does after
                    // Clear.
                    case BitAction.Pulse:
						action.Register.SetConditionBit(action.Location, sessionId, false);
						action.Register.ClearConditionBit(action.Location, sessionId, false);
						break;
                    // A BitAction value with no case is ignored.
                    default:
						break;
				}
			}
		}		

		/// <summary>
		/// Access to the Status Byte (a.k.a. IEEE-ST)
		/// </summary>
		public GpibStatusByte GpibStatusByte
		{
			get
			{
                if (m_disposed)
                {
                    throw new ObjectDisposedException("GpibStatusSystem");
                }

				return m_gpibStatusByte;
			}
		}

		/// <summary>
		/// Access to the Standard Event Status Register (IEEE-SESR)
		/// </summary>
		public ScpiStatusRegister StandardEventStatusRegister
		{
			get
			{
                if (m_disposed)
                {
                    throw new ObjectDisposedException("GpibStatusSystem");
                }

                return m_standardEventStatusRegister;
			}
		}


		/// <summary>
		/// Add status struct to status system
		/// </summary>
		/// <param name="dataStructure"></param>
		internal void AddStatusDataStructure(StatusDataStructure dataStructure)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            // No lock is taken here. A structure added after sessions exist is not given those
            // earlier session ids by this method.
            m_statusRegisters.Add(dataStructure);
		}

		/// <summary>
		/// Clear all status data structures
		/// </summary>
        internal void ClearStatus(SessionId sessionId)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            // Calls Clear on every structure in list order, status byte first.
            foreach (StatusDataStructure status in m_statusRegisters)
			{
                status.Clear(sessionId);
			}
		}

        internal virtual void PowerOnStatusClear(SessionId sessionId)
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            // When the flag is false, nothing is cleared and both enable masks keep their values.
            if (this.PowerOnStatusClearFlag)
            {
                this.ClearStatus(sessionId);
                this.GpibStatusByte.SetServiceRequestEnable(0x00, sessionId);
                this.StandardEventStatusRegister.SetEventEnable(0x00, sessionId);
            }
        }

        internal override void OverlappedOperationStarted(SessionId sessionId)
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            lock (SyncRoot)
            {
                // Only the 0→1 transition resets the event. For example, a second concurrent start
                // raises the count to 2 and the event stays reset. A session never added throws
                // KeyNotFoundException from the indexer.
                if (this.IncrementOverlappedOperations(sessionId) == 1)
                {
                    this.GetNoOperationPendingFlag(sessionId).Reset();
                }
            }
        }

        internal override void OverlappedOperationCompleted(SessionId sessionId)
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            int overlappedOperationsCount;
            lock (SyncRoot)
            {
                // TryGetValue lets a completion for a removed session return quietly.
                if (m_overlappedOperations.TryGetValue(sessionId.BaseSessionId, out overlappedOperationsCount))
                {
                    // Acts only when the count drops to exactly 0. A pending operation complete is
                    // published before the event is set, so released waiters run after the
                    // publish.
                    if (this.DecrementOverlappedOperations(sessionId) == 0)
                    {
                        this.GotoOperationCompleteIdleState(sessionId, true);
                        this.GetNoOperationPendingFlag(sessionId).Set();
                    }
                }
            }
        }

		internal void WaitForAllOperationsToComplete(SessionId sessionId)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            // Blocks with no timeout until nothing is pending or a device clear pulses the exit
            // event. The events are fetched under the lock, but the wait runs outside it, so other
            // threads can still complete operations meanwhile.
            AgilentWaitHandle.WaitAny(new AgilentManualResetEvent[]{ 
                this.GetNoOperationPendingFlag(sessionId), 
                this.GetExitOperationCompleteActiveState(sessionId)});
		}

		internal void GotoOperationCompleteIdleState(SessionId sessionId, bool setOperationComplete)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            lock (SyncRoot)
            {
                // Acts only while operation complete is active, so repeated calls publish at most
                // once. The flag is cleared whether or not OperationComplete is published.
                if (this.GetOperationCompleteActiveState(sessionId))
                {
                    if (setOperationComplete)
                    {
                        sessionId.Publish(StatusSeverity.Information, ScpiStatusNumber.OperationComplete);
                    }
                    this.SetOperationCompleteActiveState(sessionId, false);
                }
            }
		}

		internal void GotoOperationCompleteActiveState(SessionId sessionId)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            lock (SyncRoot)
			{
                // The flag is set before the count is checked. If operations are outstanding, the
                // 1→0 transition in OverlappedOperationCompleted publishes later. Trace: count 2,
                // state active; the first completion leaves the count at 1 and nothing happens;
                // the second brings it to 0, publishes and clears the flag.
                this.SetOperationCompleteActiveState(sessionId, true);

                // With nothing outstanding, OperationComplete is published right away.
                if (this.GetOverlappedOperations(sessionId) == 0) 
				{
					this.GotoOperationCompleteIdleState(sessionId, true);
				}
			}
		}

		internal void DeviceClearHandler(Object sender, SessionIdEventArgs e)
		{
            if (m_disposed)
            {
                throw new ObjectDisposedException("GpibStatusSystem");
            }

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }            

            // Passing false drops a pending operation complete without publishing it. The
            // overlapped count is not changed.
            this.GotoOperationCompleteIdleState(e.SessionId, false);
            // Set then Reset releases only threads already waiting and leaves the event unsignaled
            // for later waits.
            this.GetExitOperationCompleteActiveState(e.SessionId).Set();
            this.GetExitOperationCompleteActiveState(e.SessionId).Reset();
        }

        #region Handle synchronized access to status system nested hash tables

        /// <summary>
        /// Each getter below reads by indexer, so a session never added or already removed throws
        /// KeyNotFoundException.
        /// </summary>
        private AgilentManualResetEvent GetNoOperationPendingFlag(SessionId sessionId)
        {
            AgilentManualResetEvent event1;
            lock (SyncRoot)
            {
                event1 = m_noOperationPendingFlag[sessionId.BaseSessionId];
            }
            return event1;
        }

        private AgilentManualResetEvent GetExitOperationCompleteActiveState(SessionId sessionId)
        {
            AgilentManualResetEvent event1;
            lock (SyncRoot)
            {
                event1 = m_exitOperationCompleteActiveState[sessionId.BaseSessionId];
            }
            return event1;
        }

        private int GetOverlappedOperations(SessionId sessionId)
        {
            int count;
            lock (SyncRoot)
            {
                count = m_overlappedOperations[sessionId.BaseSessionId];
            }
            return count;
        }

        private int IncrementOverlappedOperations(SessionId sessionId)
        {
            lock (SyncRoot)
            {
                // The read and the write happen under one lock, so two concurrent callers never
                // get the same count. The nested lock in GetOverlappedOperations is reentrant.
                int count = GetOverlappedOperations(sessionId) + 1;
                m_overlappedOperations[sessionId.BaseSessionId] = count;
                return count;
            }
        }


        private int DecrementOverlappedOperations(SessionId sessionId)
        {
            lock (SyncRoot)
            {
                // There is no lower bound here; the result is whatever the stored count minus one
                // is.
                int count = GetOverlappedOperations(sessionId) - 1;
                m_overlappedOperations[sessionId.BaseSessionId] = count;
                return count;
            }
        }

        private bool GetOperationCompleteActiveState(SessionId sessionId)
        {
            bool val;
            lock (SyncRoot)
            {
                val = m_operationCompleteActiveState[sessionId.BaseSessionId];
            }
            return val;
        }

        private void SetOperationCompleteActiveState(SessionId sessionId, bool val)
        {
            lock (SyncRoot)
            {
                m_operationCompleteActiveState[sessionId.BaseSessionId] = val;
            }
        }

        #endregion

        /// <summary>
        /// Fixed bit action for one status number: the register, the bit and whether to set, clear
        /// or pulse it. All three values are set once in the constructor.
        /// </summary>
        private class StatusRegisterAction
        {
            private StatusRegister m_register;
            private byte m_bitLocation;
            private BitAction m_bitAction;

            public StatusRegisterAction(StatusRegister register,
                byte bitLocation, BitAction bitAction)
            {
                // The status byte allows bits 0 to 7 and every other register allows bits 0 to 14.
                // For example, bit 9 is rejected for a GpibStatusByte but accepted for another
                // register, and bit 15 is rejected for both.
                if (register is GpibStatusByte && (bitLocation > 7))
                {
                    throw Utilities.CreateArgumentOutOfRangeException("bitLocation", bitLocation, "Range is 0 to 7");
                }
                else if (bitLocation > 14)
                {
                    throw Utilities.CreateArgumentOutOfRangeException("bitLocation", bitLocation, "Range is 0 to 14");
                }
                m_register = register;
                m_bitLocation = bitLocation;
                m_bitAction = bitAction;
            }

            public StatusRegister Register
            {
                get { return m_register; }
            }

            public byte Location
            {
                get { return m_bitLocation; }
            }

            public BitAction Action
            {
                get { return m_bitAction; }
            }
        }
	}
}
