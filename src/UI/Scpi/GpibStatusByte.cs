using System;
using System.Threading;


using Agilent.Cdf.Api.UI.Scpi.IO;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// A status byte is a single register that represents a bit mask of some set of important events.
    /// </summary>
    public class GpibStatusByte : StatusRegister
    {
        /// <summary>
        /// For efficiency and simplicity, this class implements a status byte whose value is
        /// actually stored in the FIO driver.  This is important so that we can avoid a race
        /// condition where that clears a bit in our status byte before FIO acts on the update.  That
        /// scenario would cause FIO to get out of sync with our state which would allow
        /// instruments to sometimes miss SRQs.  To eliminate this sort of inconsistency
        /// We keep ripple_registers calls from getting to FIO and relay ripple_register calls into
        /// fio.  Now we can get slight inconsistency in the running condition summary bits but
        /// FIO is authoritative on the value of the status byte at any point.  The only race condition
        /// that remains is a projected status query where you are settings and clearing the same
        /// bit repeatedly as you are querying.
        /// </summary>
        /// <remarks>
        /// This class wraps the actual implementation.  If there is just one status byte linked to a GpibStatusByte object
        /// (the non-synchronized case) then it is simple by just keeping a reference to the object and calling methods
        /// of the object when the user calls this objects methods.  If there are many GpibStatusByte objects linking to this
        /// GpibStatusByte object (for the synchronized case) then it gets fancier by having a new SimpleGpibStatusByte object
        /// store session specific state.  The reason for this is that it allows us to hide all GPIB interaction for the synchronized
        /// case. 
        /// </remarks>
        class SimpleGpibStatusByte
        {
            /// <summary>
            /// This is the byte that stores which bits are set on this status byte.
            /// </summary>
            /// <remarks>
            /// This member is ignored if we are linked to an actual GPIB interface
            /// via the <see cref="AddClient"/> method.
            /// </remarks>
            private byte m_gpibStatus;

            /// <summary>
            /// Stores the as of yet unsent service requests. 
            /// </summary>
            /// <remarks>
            /// This member is ignored if we are linked to an actual GPIB interface
            /// via the <see cref="AddClient"/> method.
            /// </remarks>
            private byte m_serviceRequestEnable;

            // the gpib stream associated with this status byte.
            private Ieee488Stream m_gpibStream;

            /// <summary>
            /// Needed because updates to statusByte come from different threads in some cases
            /// (for instance clearing in one event, adding in another).  By keeping this internal readerWriterLock
            /// we return ourselves to the lowest level protocol of never locking a lock across a function
            /// that can call external user code.  This is important since who knows what the external code
            /// is going to do.
            /// </summary>
            private ReaderWriterLock m_readerWriterLock;


            /// <summary>
            /// Constructor.
            /// </summary>
            public SimpleGpibStatusByte()
            {
                // Each instance gets its own lock, so sessions never block each other on bit
                // updates.
                m_readerWriterLock = new ReaderWriterLock();
            }

            /// <summary>
            /// Used when cloning status bytes.  This eliminates any I/O registers that may or may
            /// not be attached to the status byte.
            /// </summary>
            /// <param name="statusByte">The status byte to copy the state from.</param>
            public SimpleGpibStatusByte(SimpleGpibStatusByte statusByte)
            {
                m_gpibStatus = statusByte.m_gpibStatus;
                m_serviceRequestEnable = statusByte.m_serviceRequestEnable;
                // The copy shares the source's stream reference, but the lock is new so the two
                // objects are locked separately.
                m_gpibStream = statusByte.m_gpibStream;
                m_readerWriterLock = new ReaderWriterLock();
            }


            /// <summary>
            /// Attaches the GPIB status byte locations to the driver.
            /// </summary>
            /// <param name="gpibStream">The gpib interface to associate with this status byte.</param>
            public virtual void AddClient(Ieee488Stream gpibStream)
            {
                // A second stream cannot be attached until RemoveClient clears the first.
                if (m_gpibStream != null)
                {
                    throw new NotSupportedException("Can only call AddClient once on non-synchronized GpibStatusBytes");
                }
                m_gpibStream = gpibStream;
            }

            /// <summary>
            /// Removes the GPIB status byte locations from the driver.
            /// </summary>
            public virtual void RemoveClient()
            {
                // After this, reads and writes fall back to the locally kept status and enable
                // bytes.
                m_gpibStream = null;
            }


            /// <summary>
            /// Gets or sets the service request enable register.  Setting this value causes the status byte summary
            /// bit and the service request RQS bit to change value depending on the state of the status byte
            /// and service request enable register.
            /// </summary>
            /// <remarks>
            /// Setting this property only affects the summary bit for the SRQ (bit 6) and the service request enable register.
            /// The status byte other bits are not affected by this property and must still be updated via calls
            /// to <see cref="StatusByte.ClearConditionBit"/> and <see cref="StatusByte.SetConditionBit"/>.
            /// </remarks>
            public virtual byte ServiceRequestEnable
            {
                get
                {
                    m_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    try
                    {
                        if (m_gpibStream != null)
                        {
                            return m_gpibStream.ServiceRequestEnableGet();
                        }
                        else
                        {
                            return m_serviceRequestEnable;
                        }
                    }
                    finally
                    {
                        m_readerWriterLock.ReleaseReaderLock();
                    }
                }

                set
                {
                    m_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                    try
                    {
                        // Bit 6 is the request-service summary bit and is never enabled, so it
                        // cannot feed its own summary; for example 0xFF is stored as 0xBF.
                        byte newValue = (byte)(value & 0xBF); // mask is 10111111
                        if (m_gpibStream != null)
                        {
                            m_gpibStream.ServiceRequestEnableSet(newValue);
                        }
                        else
                        {
                            m_serviceRequestEnable = newValue;
                            if ((m_serviceRequestEnable & m_gpibStatus) != 0)
                            {
                                m_gpibStatus |= (byte)(1 << 6);
                            }
                            else
                            {
                                m_gpibStatus &= 0xBF;
                            }
                        }
                    }
                    finally
                    {
                        m_readerWriterLock.ReleaseWriterLock();
                    }
                }
            }

            /// <summary>
            /// Gets the status byte value as it would be read in response to an SPOLL.
            /// </summary>
            /// <remarks>
            /// This method does not change state (from break to make or vice versa).
            /// </remarks>
            /// <returns>The value of the status byte.</returns>
            public virtual byte StatusByte
            {
                get
                {
                    m_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    try
                    {
                        if (m_gpibStream != null)
                        {
                            // When a stream is attached its driver holds the authoritative status
                            // byte, so the local copy is not consulted.
                            return m_gpibStream.StatusByteRead();
                        }
                        else
                        {
                            return m_gpibStatus;

                        }
                    }
                    finally
                    {
                        m_readerWriterLock.ReleaseReaderLock();
                    }
                }
            }

            public void SetConditionBit(byte location, bool clearInProgress)
            {
                // Only bits 0 to 7 exist; a larger location would shift past the byte and is
                // rejected instead.
                if (location > 7)
                {
                    throw new ArgumentException("This StatusByte is only 8 bits wide.");
                }


                m_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    if (m_gpibStream != null)
                    {
                        // With a stream attached, the bit is handed to the driver, which computes
                        // the summary itself; the local bytes are left untouched.
                        m_gpibStream.StatusByteSetBits((byte)(1 << location));
                    }
                    else
                    {
                        this.m_gpibStatus |= (byte)(1 << location);
                        // The summary bit is set when any enabled condition is set; for example
                        // enable 0x10 and status 0x10 give status 0x50.
                        bool ripple = ((this.m_serviceRequestEnable & m_gpibStatus) != 0);
                        if (ripple)
                        {
                            m_gpibStatus |= (byte)(1 << 6);
                        }
                    }
                }
                finally
                {
                    m_readerWriterLock.ReleaseWriterLock();
                }
            }

            /// <summary>
            /// Clears the specified condition bit.
            /// </summary>
            /// <param name="location">The location to the bit to clear.  Must be 0 .. &lt;=7</param>
            public void ClearConditionBit(byte location, bool clearInProgress)
            {
                if (location > 7)
                {
                    throw new ArgumentException("This StatusByte is only 8 bits wide.");
                }

                m_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    if (m_gpibStream != null)
                    {
                        m_gpibStream.StatusByteClearBits((byte)(1 << location));
                    }
                    else
                    {
                        // (~ = 1's complement)
                        this.m_gpibStatus &= (byte)~(1 << location);
                        // Bit 6 follows the summary: it is cleared once no enabled condition
                        // remains set.
                        bool ripple = ((this.m_serviceRequestEnable & m_gpibStatus) != 0);
                        if (ripple)
                        {
                            m_gpibStatus |= (byte)(1 << 6);
                        }
                        else
                        {
                            m_gpibStatus &= 0xBF;
                        }


                    }

                }
                finally
                {
                    m_readerWriterLock.ReleaseWriterLock();
                }
            }

            /// <summary>
            /// Clears the status structure, usually in response to a CLS command from the programming
            /// interface.
            /// </summary>
            /// <remarks>
            /// This is equivalent to <see cref="F:Stream.CLS"/> in some SICL implementations or 
            /// <see cref="IViClear"/> in VISA.
            /// </remarks>
            public void Clear()
            {
                m_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    // The service request enable register is left alone, as IEEE 488.2 asks.
                    if (m_gpibStream != null)
                    {
                        m_gpibStream.StatusByteClearBits((byte)(0xFF));
                    }
                    else
                    {
                        m_gpibStatus = 0;
                    }

                }
                finally
                {
                    m_readerWriterLock.ReleaseWriterLock();
                }

            }
        }

        SimpleGpibStatusByte m_gpibStatusByte;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <remarks>
        /// This type is obsolete.  The new type is named <see cref="ScpiStatusSystem"/> and actually contains one
        /// of these.
        /// </remarks>
        [Obsolete("Use the ScpiStatusSystem() constructor, which creates one of these automatically.  Obsoleted 3/26/2007", false)]
        public GpibStatusByte()
        {
            m_gpibStatusByte = new SimpleGpibStatusByte();
        }

        internal override object CreateSessionSpecificObject()
        {
            // Each new session starts from a copy of the shared status byte rather than a fresh
            // zeroed one.
            SimpleGpibStatusByte gpibStatusByte = new SimpleGpibStatusByte(m_gpibStatusByte);
            return gpibStatusByte;
        }

        /// <summary>
        /// Finds the <see cref="SimpleGpibStatusByte"/> object that is associated with the specified session.
        /// </summary>
        SimpleGpibStatusByte LookupStatusByte(SessionId sessionId)
        {
            return (SimpleGpibStatusByte)LookupSessionSpecificObject(sessionId);

        }


        /// <summary>
        /// Attaches the GPIB status byte locations to the driver.
        /// </summary>
        /// <param name="gpibStream">The Ieee488Stream to associate with this object.</param>
        /// <param name="sessionId">The session id to associate with this statusByte.</param>
        internal void AddClient(Ieee488Stream gpibStream, SessionId sessionId)
        {
            // The outer lock guards the lookup; the per-session object then takes its own
            // reader/writer lock for the update.
            Lock.WaitOne(Timeout.Infinite, false);
            try
            {
                SimpleGpibStatusByte statusByte = LookupStatusByte(sessionId);
                statusByte.AddClient(gpibStream);
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        }


        /// <summary>
        /// Removes the GPIB status byte locations from the driver.
        /// </summary>
        internal void RemoveClient(SessionId sessionId)
        {
            Lock.WaitOne(Timeout.Infinite, false);
            try
            {
                SimpleGpibStatusByte statusByte = LookupStatusByte(sessionId);
                statusByte.RemoveClient();
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        }


        /// <summary>
        /// Gets the service request enable register.  This property corresponds to the register that
        /// is set/read by the *SRE and *SRE queries.
        /// </summary>
        internal virtual byte GetServiceRequestEnable(SessionId sessionId)
        {
            byte serviceRequestEnable;
            Lock.WaitOne();
            try
            {
                SimpleGpibStatusByte statusByte = LookupStatusByte(sessionId);
                serviceRequestEnable = statusByte.ServiceRequestEnable;
            }
            finally
            {
                Lock.ReleaseMutex();
            }

            return serviceRequestEnable;
        }


        /// <summary>
        /// Sets the service request enable register.  Setting this value causes the status byte summary
        /// bit and the service request RQS bit to change value depending on the state of the status byte
        /// and service request enable register.
        /// </summary>
        /// <remarks>
        /// Setting this property only affects the summary bit for the SRQ (bit 6) and the service request enable register.
        /// The status byte other bits are not affected by this property and must still be updated via calls
        /// to <see cref="StatusByte.ClearConditionBit"/> and <see cref="StatusByte.SetConditionBit"/>.
        /// </remarks>
        internal virtual void SetServiceRequestEnable(byte serviceRequestEnableValue, SessionId sessionId)
        {
            Lock.WaitOne();
            try
            {
                SimpleGpibStatusByte statusByte = LookupStatusByte(sessionId);
                statusByte.ServiceRequestEnable = serviceRequestEnableValue;
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Gets the status byte value as it would be read in response to an SPOLL.
        /// </summary>
        /// <remarks>
        /// This method does not change state (from break to make or vice versa).
        /// </remarks>
        /// <returns>The value of the status byte.</returns>
        internal virtual byte GetStatusByte(SessionId sessionId)
        {
            byte statusByte;
            Lock.WaitOne();
            try
            {
                SimpleGpibStatusByte bits = LookupStatusByte(sessionId);
                statusByte = bits.StatusByte;
            }
            finally
            {
                Lock.ReleaseMutex();
            }
            return statusByte;
        }

        /// <summary>
        /// Sets the specified condition bit in this status byte.
        /// </summary>
        /// <param name="location">The location to the bit to set.  Must be 0 .. &lt;=7</param>
        /// <param name="clearInProgress">If <see langword="true"/> then the instrument is clearing all conditions as a side effect
        /// of another operation (such as a *cls) and is giving all connected registers the chance to refresh their
        /// state in a consistent manner.  Should abort as much work as possible when <see langword="true"/>.</param>
        /// <param name="sessionId">The session for which to set this condition bit in the status byte.  If <see langword="null"/>
        /// then the condition is set on the global condition for that bit.</param>
        internal override void SetConditionBit(byte location, SessionId sessionId, bool clearInProgress)
        {
            if (sessionId == null)
            {
                Lock.WaitOne();
                try
                {
                    // A null session applies the bit to every registered session; the recursive
                    // calls re-enter the mutex, which the owning thread is allowed to do.
                    foreach (SessionId queueBit in SessionSpecificData.Keys)
                    {
                        SetConditionBit(location, queueBit, clearInProgress);
                    }
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
                return;
            }

            // A session that is not registered makes the lookup throw ArgumentException, which the
            // status structure above catches and ignores.
            Lock.WaitOne();
            {
                SimpleGpibStatusByte statusByte;
                try
                {
                    statusByte = LookupStatusByte(sessionId);
                    statusByte.SetConditionBit(location, clearInProgress);
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Clears the specified condition bit.
        /// </summary>
        /// <param name="location">The location to the bit to clear.  Must be 0 .. &lt;=7</param>
        /// <param name="sessionId">The session for which to update this status byte.  If <see langword="null"/>
        /// then the condition is cleared on the global condition for that bit.</param>
        /// <param name="clearInProgress">If <see langword="true"/> then the instrument is clearing all conditions as a side effect
        /// of another operation (such as a *cls) and is giving all connected registers the chance to refresh their
        /// state in a consistent manner.  Should abort as much work as possible when <see langword="true"/>.</param>
        internal override void ClearConditionBit(byte location, SessionId sessionId, bool clearInProgress)
        {
            if (sessionId == null)
            {
                Lock.WaitOne();
                try
                {
                    // Clearing with a null session walks the same per-session keys as setting, so
                    // every session sees the bit cleared.
                    foreach (SessionId queueBit in SessionSpecificData.Keys)
                    {
                        ClearConditionBit(location, queueBit, clearInProgress);
                    }
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
                return;
            }

            Lock.WaitOne();
            {
                SimpleGpibStatusByte statusByte;
                try
                {
                    statusByte = LookupStatusByte(sessionId);
                    statusByte.ClearConditionBit(location, clearInProgress);
                }
                finally
                {
                    Lock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Clears the status structure, usually in response to a CLS command from the programming
        /// interface.
        /// </summary>
        /// <remarks>
        /// This is equivalent to <see cref="F:Stream.CLS"/> in some SICL implementations or 
        /// <see cref="IViClear"/> in VISA.
        /// </remarks>
        /// <param name="sessionId">The session to clear this status byte for.</param>
        internal override void Clear(SessionId sessionId)
        {
            Lock.WaitOne();
            try
            {
                // Clear needs a registered session; a null id makes the lookup throw
                // ArgumentNullException rather than clearing every session.
                SimpleGpibStatusByte statusByte = LookupStatusByte(sessionId);
                statusByte.Clear();
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        }
    }
}
