using System;
using System.IO;
using System.Runtime;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// Defines an Ieee488ProtocolStream object.
	/// </summary>
	public abstract class Ieee488Stream : CommonScpiStream
	{
	    /// <summary>
	    /// Null means the stream is closed or was never set up; DisposedCheck and ioc both treat a
	    /// null adapter as disposed.
	    /// </summary>
	    private LdsIoAdapter m_adapter;
		
		internal Ieee488Stream(string connectionName, StatusSystem statusSystem) : base(connectionName, statusSystem)
		{
		}

        /// <summary>
        /// When connecting is false the adapter is stored but no driver callbacks are registered
        /// and the EOS state keeps its defaults until CommonSetup is called.
        /// </summary>
        internal Ieee488Stream(string connectionName, StatusSystem statusSystem, LdsIoAdapter handle, bool connecting)
            : base(connectionName, statusSystem)
		{
            m_adapter = handle;
            if (connecting)
            {
                CommonSetup(m_adapter);
            }
		}

        private void DisposedCheck()
        {
            if (m_adapter == null) throw new ObjectDisposedException("Ieee488Stream");
        }

        /// <summary>
        /// The integer is cast straight to a control code, so the caller must pass a value that
        /// LdsIoAdapter.ControlCodes defines.
        /// </summary>
        internal void ioc(int iocToPerform)
        {
            if (m_adapter == null) throw new ObjectDisposedException("Ieee488Stream");
            m_adapter.Control((LdsIoAdapter.ControlCodes)iocToPerform);
        }

        internal LdsIoAdapter Adapter 
        {
            get { return m_adapter; }
        }

        /// <summary>
        /// Each delegate is kept in a field as well as passed to the adapter, so the stream holds a
        /// reference to every callback it hands over for as long as the stream lives.
        /// </summary>
        internal void CommonSetup(LdsIoAdapter adapter)
        {
            m_adapter = adapter;
            m_dcasDel = new LdsIoAdapter.DCASDelegate(OnDriverDeviceClear);
            // The same second argument, 4, is passed for every registration except the
            // driver-error one, which passes 5.
            m_adapter.RegisterDCAS(m_dcasDel, 4);

            m_getDel = new LdsIoAdapter.GETDelegate(OnDriverTrigger);
            m_adapter.RegisterGET(m_getDel, 4);

            m_macDel = new LdsIoAdapter.MACDelegate(OnDriverMyAddressChanged);
            m_adapter.RegisterMAC(m_macDel, 4);

            m_rlcDel = new LdsIoAdapter.RLCDelegate(OnDriverRemoteLocalChanged);
            m_adapter.RegisterRLC(m_rlcDel, 4);

            m_srqcDel = new LdsIoAdapter.SRQCDelegate(OnDriverServiceRequest);
            m_adapter.RegisterSRQC(m_srqcDel, 4);

            m_interrDel = new LdsIoAdapter.InterrDelegate(OnDriverQueryInterrupted);
            m_adapter.RegisterInterr(m_interrDel, 4);

            m_untermDel = new LdsIoAdapter.UntermDelegate(OnDriverQueryUnterminated);
            m_adapter.RegisterUnterm(m_untermDel, 4);

            m_deadlockedDel = new LdsIoAdapter.DeadlockDelegate(OnDriverDeadlocked);
            m_adapter.RegisterDeadlock(m_deadlockedDel, 4);

            m_driverErrorDel = new LdsIoAdapter.DriverErrorDelegate(OnDriverDriverError);
            m_adapter.RegisterDriverError(m_driverErrorDel, 5);

            // Calling this again on a live stream also clears any pending end reason and the EOS
            // flag.
            m_endReason = ScpiStream.EosReasons.None;
            m_atEOS = false;
        }

        private LdsIoAdapter.DCASDelegate m_dcasDel;
        private LdsIoAdapter.GETDelegate m_getDel;
        private LdsIoAdapter.MACDelegate m_macDel;
        private LdsIoAdapter.RLCDelegate m_rlcDel;
        private LdsIoAdapter.SRQCDelegate m_srqcDel;
        private LdsIoAdapter.InterrDelegate m_interrDel;
        private LdsIoAdapter.UntermDelegate m_untermDel;
        private LdsIoAdapter.DeadlockDelegate m_deadlockedDel;
        private LdsIoAdapter.DriverErrorDelegate m_driverErrorDel;

        private ScpiStream.EosReasons m_endReason;
        private bool m_atEOS;
        /// <summary>
        /// Set by the first WriteToStream of a message, so ValidQueryParsed goes to the adapter at
        /// most once per message until EndOfMessageParsed or ErrorProcessingComplete clears it.
        /// </summary>
        private bool m_sentValidQuery = false;

        /// <summary>
        /// A group execute trigger is replayed as this text, so the parser sees it the same way as
        /// a typed *TRG command followed by a newline-with-END.
        /// </summary>
        private static readonly string c_trigString = String.Concat("*TRG", Convert.ToChar((short)LdsIoAdapter.SpecialChars.NewlineEnd, Scpi.CultureInfo));
        /// <summary>
        /// -1 means no trigger is being replayed; 0 and above index the next character of
        /// c_trigString.
        /// </summary>
        private int m_trigIndex = -1;
        /// <summary>
        /// Cleared as soon as any ordinary data byte is read, so a GET that arrives in the middle
        /// of a program message is refused.
        /// </summary>
        private bool m_getAllowed = true;
        /// <summary>
        /// Set by device clear, interrupted query or unterminated query; while set, writes are
        /// dropped, flushes skip PutWait and EndOfMessageParsed skips the adapter, until
        /// ErrorProcessingComplete clears it.
        /// </summary>
        private bool m_inBadState = false;

        /// <summary>
		/// Terminates stream parsing, as if a command had terminated.
		/// Stream is at EOS after this call.
		/// </summary>
		public override void TerminateParsing()
		{
            DisposedCheck();
			// ParsingTerminated cannot be cleared later, because ResetEos refuses any request that
			// includes it.
			m_endReason |= ScpiStream.EosReasons.ParsingTerminated;
		    m_adapter.Control(LdsIoAdapter.ControlCodes.TerminateParsing);
		}

		/// <summary>
		/// Returns the reason for EOS, if any was detected.
		/// </summary>
		/// <returns>The reasons for EOS.</returns>
		public override ScpiStream.EosReasons WhyEos()
		{
            return m_endReason;
		}

        /// <summary>
        /// Called when the program has parsed the program message terminator
        /// and all responses have been sent.
        /// </summary>
        /// <returns>Non-zero if this is an invalid system state.</returns>
        internal override ScpiStatusNumber EndOfMessageParsed()
        {
            DisposedCheck();
            base.EndOfMessageParsed();

            int status = 0;
            // In the bad state the adapter is not told, status stays 0, and NoError is returned.
            if (!m_inBadState)
            {
                status = m_adapter.Control(LdsIoAdapter.ControlCodes.EndOfMessageParsed);
                m_sentValidQuery = false;
                m_getAllowed = true;
            }

            ScpiStatusNumber err;
            // Adapter status codes map to SCPI errors here; -56 and any code not listed become
            // SystemError.
            switch (status)
            {
                case 0: 
                    err = ScpiStatusNumber.NoError;
                    break;

                case -12:
                    err = ScpiStatusNumber.QueryUnterminated;
                    break;

                case -13:
                    err = ScpiStatusNumber.QueryInterrupted;
                    break;

                case -14:
                    err = ScpiStatusNumber.QueryDeadlocked;
                    break;

                case -5:
                    err = ScpiStatusNumber.InternalOperationOutOfMemory;
                    break;

                // Fall through for all other failing errors
                case -56:
                default:
                    err = ScpiStatusNumber.SystemError;
                    break;
            }

            return err;
        }

        /// <summary>
        /// Called when the stream is complete with query handling.
        /// </summary>
        public override void ErrorProcessingComplete()
        {
            DisposedCheck();
            // ReleaseError must reach the adapter before the bad state is cleared so that later
            // writes are passed on again.
            m_adapter.Control(LdsIoAdapter.ControlCodes.ReleaseError);
            m_inBadState = false;
            m_sentValidQuery = false;
        }

        internal override void ActualClose()
        {
            base.ActualClose();
            // The adapter is disposed once and then set to null, so later calls through
            // DisposedCheck throw ObjectDisposedException.
            if (m_adapter != null) m_adapter.Dispose();
            m_adapter = null;
        }

        /// <summary>
        /// Get a character, either from a command or from a 
        /// specified string.
        /// </summary>
        private short GetNextChar()
        {
            short c;
            // While a trigger is being replayed its characters are served first and the adapter is
            // not read.
            if (m_trigIndex >= 0)
            {
                c = (short)c_trigString[m_trigIndex++];
                if (m_trigIndex >= c_trigString.Length)
                {
                    m_trigIndex = -1;
                }
            }
            else
            {
                c = m_adapter.GetChar();
            }

            return c;
        }

        /// <summary>
        /// Read data from the device.
        /// </summary>
        /// <param name="buffer">Data buffer to read into.</param>
        /// <param name="offset">Offset into buffer.</param>
        /// <param name="count">Bytes to read.</param>
        /// <returns>Actual bytes read.</returns>
        protected override Int32 ReadFromStream(Byte[] buffer, Int32 offset, Int32 count)
        {
            int subtotal = 0;

            DisposedCheck();
            if (buffer == null) throw new ArgumentNullException("buffer");
            if (offset < 0) throw Portability.Utilities.CreateArgumentOutOfRangeException("offset", offset, "Offset must be greater than zero");
            if (count < 0) throw Portability.Utilities.CreateArgumentOutOfRangeException("count", count, "Count must be greater than zero");
            if (offset + count > buffer.Length) throw new ArgumentException("Offset plus count must be less than buffer.Length", "offset");

            // After an end is seen, reads return 0 until ResetEos clears every end reason.
            if (m_atEOS)
            {
                return 0;
            }

            // For large quantities, don't go one char at a time.
            if (count > 1 && m_trigIndex == -1 && offset == 0)
            {
                subtotal = m_adapter.GetBlock(buffer, count);
            }

            // Special characters are handled only on the one-character path below. Any short block
            // read falls through here to finish with that path.
            if (subtotal < count)
            {
                short charRead = GetNextChar();
                bool done = false;
                while (!done)
                {
                    switch (charRead)
                    {
                        case (short)LdsIoAdapter.SpecialChars.EndOfFile:
                            m_endReason |= ScpiStream.EosReasons.DeviceClear;
                            OnDeviceClearInitiated(new SessionIdEventArgs(this.SessionId));
                            // Only a non-GPIB stream marks ParsingTerminated on EndOfFile. Both
                            // kinds still go on to End and stop with a program message terminator.
                            if (!(this is Gpib488Stream)) // Not for GPIB
                            {
                                m_endReason |= ScpiStream.EosReasons.ParsingTerminated;
                                goto case (short)LdsIoAdapter.SpecialChars.End;
                            }

                            // GPIB Falls through
                            goto case (short)LdsIoAdapter.SpecialChars.End;

                        case (short)LdsIoAdapter.SpecialChars.NewlineEnd:
                            // The newline is kept in the data so the parser sees the terminator,
                            // and then it ends the message like End does.
                            buffer[offset + subtotal] = (byte)'\n';
                            subtotal++;
                            goto case (short)LdsIoAdapter.SpecialChars.End;
                        
                        case (short)LdsIoAdapter.SpecialChars.End:
                            m_endReason |= ScpiStream.EosReasons.ProgramMessageTerminator;
                            m_atEOS = true;
                            done = true;
                            break;

                        case (short)LdsIoAdapter.SpecialChars.DeviceClear:
                            m_inBadState = true;
                            m_endReason |= ScpiStream.EosReasons.DeviceClear;
                            m_atEOS = true;
                            done = true;
                            break;

                        // A GET during a message throws GetNotAllowed after setting EOS. Otherwise
                        // it starts the *TRG replay and the loop keeps reading.
                        case (short)LdsIoAdapter.SpecialChars.GroupExecuteTrigger:
                            if (!m_getAllowed)
                            {
                                m_atEOS = true;
                                done = true;
                                throw new InstrumentException(ScpiStatusNumber.GetNotAllowed);
                            }

                            m_trigIndex = 0;
                            break;

                        case (short)LdsIoAdapter.SpecialChars.QueryInterrupted:
                            m_inBadState = true;
                            m_endReason |= ScpiStream.EosReasons.QueryInterrupted;
                            m_atEOS = true;
                            done = true;
                            break;

                        case (short)LdsIoAdapter.SpecialChars.QueryUnterminated:
                            m_inBadState = true;
                            m_endReason |= ScpiStream.EosReasons.QueryUnterminated;
                            m_atEOS = true;
                            done = true;
                            break;

                        default:
                            m_getAllowed = false;
                            buffer[offset + subtotal] = (byte)charRead;
                            subtotal++;
                            break;
                    }

                    // The loop stops once count bytes are stored, even inside a trigger replay,
                    // and the next read picks the replay up where it stopped.
                    if (subtotal >= count)
                    {
                        done = true;
                    }
                    else if (!done)
                    {
                        charRead = GetNextChar();
                    }
                }
            }

            return subtotal;
        }

        /// <summary>
        /// Reset the end of stream condition.
        /// </summary>
        /// <param name="reasons">The reasons for EOS to reset.</param>
        /// <returns>False if the EOS reason can't be reset.</returns>
        public override Boolean ResetEos(ScpiStream.EosReasons reasons)
        {
            // A few cases where we don't want to allow this
            //
            if ((reasons & ScpiStream.EosReasons.ParsingTerminated) != 0)
            {
                // Programitically terminating parsing cannot be reset
                //

                return false;
            }

            // In the bad state nothing is reset but true is still returned; Sleep(0) yields the
            // thread so a caller polling in a loop does not spin.
            if (m_inBadState)
            {
                // We don't want to allow this to spin too hard
                // when we're only calling it to get this done
                //
                System.Threading.Thread.Sleep(0);
            }
            else
            {
                // Never reset forced abort
                //
                reasons &= ~ScpiStream.EosReasons.Target;
                // EOS and GET permission come back only when no end reason is left; a Target
                // reason is never cleared, so it keeps EOS in place.
                m_endReason &= ~reasons;
                if (m_endReason == ScpiStream.EosReasons.None)
                {
                    m_atEOS = false;
                    m_getAllowed = true;
                }
            }
            
            return true;
        }

        /// <summary>
		/// Write data to the device.
		/// </summary>
		/// <param name="buffer">Data buffer to use.</param>
		/// <param name="offset">Offset into buffer.</param>
		/// <param name="count">Bytes to write.</param>
		protected override void WriteToStream(Byte[] buffer, Int32 offset, Int32 count, Boolean sendEnd)
        {
            // This returns before DisposedCheck, so in the bad state even a closed stream drops
            // the write without throwing.
            if (m_inBadState) return;

            DisposedCheck();
            if (buffer == null) throw new ArgumentNullException("buffer");
            if (offset < 0) throw Portability.Utilities.CreateArgumentOutOfRangeException("offset", offset, "Offset must be greater than zero");
            if (count < 0) throw Portability.Utilities.CreateArgumentOutOfRangeException("count", count, "Count must be greater than zero");
            if (offset + count > buffer.Length) throw new ArgumentException("Offset plus count must be less than buffer.Length", "offset");

            // A single newline written with sendEnd becomes the SentEnd marker in place of data
            // bytes, so it does not count as the first reply of a query.
            if (count == 1 && buffer[offset] == (byte)'\n' && sendEnd)
            {
                m_adapter.PutChar((short) LdsIoAdapter.SpecialChars.SentEnd);
            } 
            else
            {
                if (!m_sentValidQuery)
                {
                    m_sentValidQuery = true;
                    m_adapter.Control(LdsIoAdapter.ControlCodes.ValidQueryParsed);
                }

                m_adapter.PutBlock(buffer, offset, count);
            }
		}

        /// <summary>
		/// Push any buffered bytes on to the stream.
		/// </summary>
		public override void Flush()
		{
            DisposedCheck();
            // In the bad state buffered output is not waited on.
            if (!m_inBadState) m_adapter.PutWait();
            return;
		}

        #region event dispatchers

        /// <summary>
        /// Driver callback for SICL/Visa DCAS library.
        /// </summary>
        /// <param name="data">nonsense</param>
        protected virtual void OnDriverDeviceClear(int data)
        {
            OnDeviceClearInitiated(new SessionIdEventArgs(this.SessionId));
        }

        /// <summary>
        /// Driver callback for SICL/Visa GET library.
        /// </summary>
        /// <param name="data">nonsense</param>
        protected virtual void OnDriverTrigger(int data)
        {
            OnTrigger(new SessionIdEventArgs(this.SessionId));
        }

        /// <summary>
        /// Driver callback for SICL/Visa MAC library.
        /// </summary>
        /// <param name="status">My Addressed Status bit set.</param>
        /// <param name="data">nonsense</param>
        protected virtual void OnDriverMyAddressChanged(int status, int data)
        {
            // The eight low status bits, 1 through 128, map in order to the eight flags in
            // AddressStatusEventArgs; higher bits are ignored.
            AddressStatusEventArgs e = new AddressStatusEventArgs(this.SessionId,
                (status & 1) != 0, 
                (status & 2) != 0,
                (status & 4) != 0,
                (status & 8) != 0,
                (status & 16) != 0,
                (status & 32) != 0,
                (status & 64) != 0,
                (status & 128) != 0);

            OnMyAddressChanged(e);
        }

        /// <summary>
        /// Driver callback for SICL/Visa RLC library.
        /// </summary>
        /// <param name="status">Remote Local Changed Status bit set.</param>
        /// <param name="data">nonsense</param>
        protected virtual void OnDriverRemoteLocalChanged(int status, int data)
        {
            AddressStatusEventArgs e = new AddressStatusEventArgs(this.SessionId,
                (status & 1) != 0,
                (status & 2) != 0,
                (status & 4) != 0,
                (status & 8) != 0,
                (status & 16) != 0,
                (status & 32) != 0,
                (status & 64) != 0,
                (status & 128) != 0);

            OnRemoteLocalChanged(e);
        }

        /// <summary>
        /// Driver callback for SICL/Visa SRQC library.
        /// </summary>
        /// <param name="rsvStatus">0 if not set.</param>
        /// <param name="data">nonsense</param>
        protected virtual void OnDriverServiceRequest(int rsvStatus, int data)
        {
            // Any non-zero rsvStatus counts as set.
            ServiceRequestEventArgs e = new ServiceRequestEventArgs(this.SessionId, rsvStatus != 0);
            OnServiceRequest(e);
        }

        /// <summary>
        /// Driver callback for SICL/Visa Interrupted Query library.
        /// </summary>
        /// <param name="data">nonsense</param>
        protected virtual void OnDriverQueryInterrupted(int data)
        {
            OnQueryInterrupted(new SessionIdEventArgs(this.SessionId));
        }

        /// <summary>
        /// Driver callback for SICL/Visa Unterminated Query library.
        /// </summary>
        /// <param name="data">nonsense</param>
        protected virtual void OnDriverQueryUnterminated(int data)
        {
            OnQueryUnterminated(new SessionIdEventArgs(this.SessionId));
        }

        /// <summary>
        /// Driver callback for SICL/Visa Deadlock library.
        /// </summary>
        /// <param name="data">nonsense</param>
        protected virtual void OnDriverDeadlocked(int data)
        {
            OnDeadlocked(new SessionIdEventArgs(this.SessionId));
        }
        
        /// <summary>
        /// Driver callback for SICL/Visa Driver Error library.
        /// </summary>
        /// <param name="errorNumber">C siclErrno</param>
        /// <param name="errorOperation">C operation</param>
        /// <param name="errorMessage">Error Message</param>
        /// <param name="interruptServiceRoutine">nonzero if during interrupt service routine.</param>
        /// <param name="data">nonsense</param>
        protected virtual void OnDriverDriverError(int errorNumber, int errorOperation, string errorMessage, bool interruptServiceRoutine, int data)
        {
            DriverErrorEventArgs er = new DriverErrorEventArgs(this.SessionId, errorNumber,
                errorOperation, errorMessage, interruptServiceRoutine);

            OnDriverError(er);
        }

        #endregion

        #region statusByte
        /// <summary>
		/// Asserts bits in the event register to make 1's appear in the status
		/// register.
		/// </summary>
		/// <param name="bitPattern">Bit pattern.</param>
		public void StatusByteSetBits(Byte bitPattern)
		{
		    DisposedCheck();
		    m_adapter.SpollSet(bitPattern);
		}

		/// <summary>
		/// De-asserts bits in the event register to make 0's appear in the
		/// status register.
		/// </summary>
		/// <param name="bitPattern">Bit pattern.</param>
		public void StatusByteClearBits(Byte bitPattern)
		{
		    DisposedCheck();
		    m_adapter.SpollClear(bitPattern);
		}

		/// <summary>
		/// Reads the serial poll status register.
		/// </summary>
		/// <returns>Bit pattern.</returns>
		public Byte StatusByteRead()
		{
		    DisposedCheck();
		    return m_adapter.SpollRead();
		}

		/// <summary>
		/// Sets the serial poll enable register.
		/// </summary>
		/// <param name="enableRegister">What bits are enabled or unenabled in
		/// the enable register.</param>
		public void ServiceRequestEnableSet(Byte enableRegister)
		{
		    DisposedCheck();
		    m_adapter.SpollEnSet(enableRegister);
		}

		/// <summary>
		/// Reads the serial poll enable register.
		/// </summary>
		/// <returns>Which bits are enabled or disabled.</returns>
		public Byte ServiceRequestEnableGet()
		{
		    DisposedCheck();
		    return m_adapter.SpollEnRead();
		}

        /// <summary>
        /// Issues a GPIB go to local command.
        /// </summary>
        public virtual void ReturnToLocal()
        {
            DisposedCheck();
            m_adapter.Control(LdsIoAdapter.ControlCodes.ReturnToLocal);
        }
        #endregion
    }
}
