using System;

using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.Cdf.Api.UI.Scpi
{
	/// <summary>
	/// This class is the status system for an instrument based off of the SCPI driver.  
	/// The status system will contain an error queue, standard event, operational, and 
	/// questionable status registers.  The IEEE-488 standard requires the status byte.
	/// </summary>
	public class ScpiStatusSystem : GpibStatusSystem
	{
        /// <summary>
        /// The default size for the Error Queue
        /// </summary>
		private const int c_defaultErrorQueueSize = 30;
        /// <summary>
        /// All three structures are created once in the constructor and are never replaced
        /// afterwards.
        /// </summary>
        private ScpiStatusRegister m_statusOperation;
        private ScpiStatusRegister m_statusQuestionable;
		private ScpiErrorQueue m_errorQueue;

        /// <summary>
        /// Constructs a <see cref="ScpiStatusSystem"/> with default operation and questionable status registers.
        /// </summary>
        /// <remarks>
        /// The default error queue will be of size <see cref="c_defaultErrorQueueSize"/>.
        /// The default operation status register will be global. The default
        /// questionable status register will be global.
        /// </remarks>
        [Obsolete("Use the ScpiStatusSystem(bool, bool) constructor.  Obsoleted 12/12/2007.", false)]
		public ScpiStatusSystem()
            :
            this(true, true)
		{
		}

        /// <summary>
        /// Constructs a <see cref="ScpiStatusSystem"/> with default status registers.
        /// </summary>
        /// <param name="operationStatusRegisterIsGlobal">
        /// Determines whether or not the operation status register
        /// is global.  Use <c>true</c> if the parent instrument
        /// has the notion of multiple sessions.
        /// </param>
        /// <param name="questionableStatusRegisterIsGlobal">
        /// Determines whether or not the questionable status register
        /// is global.  Use <c>true</c> if the parent instrument
        /// has the notion of multiple sessions.
        /// </param>
        /// <remarks>
        /// The default error queue will be of size <see cref="c_defaultErrorQueueSize"/>.
        /// </remarks>
        public ScpiStatusSystem
            (
            bool operationStatusRegisterIsGlobal,
            bool questionableStatusRegisterIsGlobal
            )
            :
            this(new GpibStatusByte(), new ScpiErrorQueue(c_defaultErrorQueueSize), operationStatusRegisterIsGlobal, questionableStatusRegisterIsGlobal)
        {
        }

        /// <summary>
        /// Constructs a <see cref="ScpiStatusSystem"/> with the specified <see cref="GpibStatusByte"/>
        /// and default Error Queue and <see cref="ScpiStatusRegister"/> objects.
        /// </summary>
        /// <param name="status">This is the GPIB status byte.</param>
        /// <remarks>
        /// The default error queue will be of size <see cref="c_defaultErrorQueueSize"/>.
        /// </remarks>
        [Obsolete("use the ScpiStatusSystem() constructor.  Obsoleted 3/26/2007.", false)]
        public ScpiStatusSystem(GpibStatusByte status)
            :
            this(status, new ScpiErrorQueue(c_defaultErrorQueueSize), true, true)
        {
        }
        

        /// <summary>
        /// Constructs a <see cref="ScpiStatusSystem"/> with the specified error queue size, a <see cref="GpibStatusByte"/>,
        /// and with default standard event, operational and questionable status registers.
        /// </summary>
        /// <param name="status">The instances of the Ieee-488 gpib status byte.</param>
        /// <param name="errorQueueSize">The size of the error queue.</param>
        /// <remarks>
        /// Default standard event, operational and questionable status registers use the <see cref="c_defaultErrorQueueSize"/>.
        /// </remarks>
        [Obsolete("use the ScpiStatusSystem() constructor.  Obsoleted 3/26/2007.", false)]
        public ScpiStatusSystem(GpibStatusByte status, int errorQueueSize)
            :
            this(status, new ScpiErrorQueue(errorQueueSize), true, true)
        {
        }
        

        /// <summary>
        /// Constructs a <see cref="ScpiStatusSystem"/> with the specified error queue, a <see cref="GpibStatusByte"/>,
        /// and with default standard event, operational and questionable status registers.
        /// </summary>
        /// <param name="status">The instances of the Ieee-488 gpib status byte.</param>
        /// <param name="errorQueue">The instance of the Error Queue.</param>
        /// <remarks>
        /// Default standard event, operational and questionable status registers use the <see cref="c_defaultErrorQueueSize"/>.
        /// </remarks>
        [Obsolete("use the ScpiStatusSystem() constructor.  Obsoleted 3/26/2007.", false)]
        public ScpiStatusSystem(GpibStatusByte status, ScpiErrorQueue errorQueue)
            :
            this(status, errorQueue, true, true)
        {
        }

        /// <summary>
        /// Constructs a <see cref="ScpiStatusSystem"/> with the specified error queue, a <see cref="GpibStatusByte"/>,
        /// and with default standard event, operational and questionable status registers.
        /// </summary>
        /// <param name="status">The instances of the Ieee-488 gpib status byte.</param>
        /// <param name="errorQueue">The instance of the Error Queue.</param>
        /// <param name="operationStatusRegisterIsGlobal">
        /// Determines whether or not the operation status register
        /// is global.  Use <c>true</c> if the parent instrument
        /// has the notion of multiple sessions.
        /// </param>
        /// <param name="questionableStatusRegisterIsGlobal">
        /// Determines whether or not the questionable status register
        /// is global.  Use <c>true</c> if the parent instrument
        /// has the notion of multiple sessions.
        /// </param>
        /// <remarks>
        /// Default standard event, operational and questionable status registers use the <see cref="c_defaultErrorQueueSize"/>.
        /// </remarks>
        [Obsolete("use the ScpiStatusSystem() constructor.  Obsoleted 3/26/2007.", false)]
        public ScpiStatusSystem(GpibStatusByte status, ScpiErrorQueue errorQueue, bool operationStatusRegisterIsGlobal, bool questionableStatusRegisterIsGlobal)
            :
            base(status)
		{
			// The error queue is attached to status byte bit 2, the questionable register to bit
			// 3, and the operation register to bit 7.
			m_errorQueue = errorQueue;
            AddStatusDataStructure(errorQueue);
            m_errorQueue.Attach(this.GpibStatusByte, 2);
            // OperationComplete is disabled in the error queue, so that event never adds an entry
            // to it.
            m_errorQueue.DisableScpiEvent(ScpiStatusNumber.OperationComplete);
            // The positive transition filter presets to 32767, so the 15 low bits report rising
            // edges; the negative filter presets to 0.
            m_statusQuestionable = new ScpiStatusRegister(questionableStatusRegisterIsGlobal, 0, 0, 32767);
            m_statusQuestionable.Attach(this.GpibStatusByte, 3);
            AddStatusDataStructure(m_statusQuestionable);
            m_statusOperation = new ScpiStatusRegister(operationStatusRegisterIsGlobal, 0, 0, 32767);
            m_statusOperation.Attach(this.GpibStatusByte, 7);
            AddStatusDataStructure(m_statusOperation);
		}

        public ScpiStatusRegister OperationStatusRegister 
        { 
            get
            {
                return m_statusOperation;
            }
        }
        
        public ScpiStatusRegister QuestionableStatusRegister
        {
            get
            {
                return m_statusQuestionable;
            }
        }

        /// <summary>
        /// This is the status system's ErrorQueue.
        /// </summary>
        public ScpiErrorQueue ScpiErrorQueue
        {
            get
            {
                return m_errorQueue;
            }
        }

        /// <summary>
        /// Create an user defined status register.
        /// </summary>
        /// <param name="isGlobal">This register is global?</param>
        public ScpiStatusRegister CreateScpiStatusRegister(bool isGlobal)
        {
            // Every register made here is added to StatusDataStructures, so Preset also resets it.
            ScpiStatusRegister statusRegister = new ScpiStatusRegister(isGlobal);
            AddStatusDataStructure(statusRegister);
            return statusRegister;
        }

        /// <summary>
        /// Create an user defined status register.
        /// </summary>
        /// <param name="isGlobal">This register is global?</param>
        /// <param name="presetNegativeTransitionFilter">The preset value of the negative transition filter.</param>
        /// <param name="presetPositiveTransitionFilter">The preset value of the positive transition filter.</param>
        public ScpiStatusRegister CreateScpiStatusRegister(bool isGlobal, short presetNegativeTransitionFilter, short presetPositiveTransitionFilter)
        {
            ScpiStatusRegister statusRegister = new ScpiStatusRegister(isGlobal, presetNegativeTransitionFilter, presetPositiveTransitionFilter);
            AddStatusDataStructure(statusRegister);
            return statusRegister;
        }
        
		internal override void Enqueue(StatusQueueItem errorInformation, SessionId sessionId)
		{
			// Only queueable items are validated and queued. The SESR bit action runs only when
			// the queue reports the item as a new error.
			if (errorInformation.IsQueueable)
			{
                errorInformation.Validate();
				bool newError = m_errorQueue.Enqueue(errorInformation, sessionId);

				if (newError)
				{
					PerformSesrBitAction(errorInformation, sessionId);
				}
			}

			// The bit action runs for every item, whether or not it was queued.
			PerformBitAction(errorInformation, sessionId);
		}

        /// <summary>
        /// SCPI *RST
        /// </summary>
        /// <param name="sessionId">A SessionId to indentify the driver session.</param>
        public void Preset(SessionId sessionId)
        {
            // Leave out StandardEventStatusRegister and GpibStatusByte.
            // They are not affected by SCPI Preset.
            foreach (StatusDataStructure data in StatusDataStructures)
            {
                // Only ScpiStatusRegister instances are preset. The standard event register and
                // the status byte are excluded by reference.
                if (data != StandardEventStatusRegister
                    && data != GpibStatusByte)
                {
                    ScpiStatusRegister scpiData = data as ScpiStatusRegister;
                    if (scpiData != null)
                    {
                        scpiData.Preset(sessionId);
                    }
                }
            }
        }

        internal override void PowerOnStatusClear(SessionId sessionId)
        {
            // A SCPI preset is done before the base power-on clear, and only when the power-on
            // clear flag is set.
            if (PowerOnStatusClearFlag)
            {
                Preset(sessionId);
            }

            base.PowerOnStatusClear(sessionId);
        }
	}
}
