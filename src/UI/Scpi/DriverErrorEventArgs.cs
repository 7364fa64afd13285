namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// An error the I/O driver reports for a stream.
    /// </summary>
    public class DriverErrorEventArgs : SessionIdEventArgs
    {
        private DriverErrorCode m_errorCode;
        private DriverOperation m_operation;
        private string m_message;
        private bool m_interruptServiceRoutine;

        public DriverErrorEventArgs(SessionId sessionId, int errorNumber, int errorOperation,
            string message, bool interruptServiceRoutine)
            : base(sessionId)
        {
            m_errorCode = (DriverErrorCode)errorNumber;
            m_operation = (DriverOperation)errorOperation;
            m_message = message;
            m_interruptServiceRoutine = interruptServiceRoutine;
        }

        /// <summary>
        /// The driver's error code.
        /// </summary>
        public DriverErrorCode ErrorCode
        {
            get { return m_errorCode; }
        }

        /// <summary>
        /// The driver operation that failed.
        /// </summary>
        public DriverOperation Operation
        {
            get { return m_operation; }
        }

        /// <summary>
        /// The driver's text for the error.
        /// </summary>
        public string Message
        {
            get { return m_message; }
        }

        /// <summary>
        /// True when the error happened in the driver's interrupt service routine.
        /// </summary>
        public bool InterruptServiceRoutine
        {
            get { return m_interruptServiceRoutine; }
        }
    }
}
