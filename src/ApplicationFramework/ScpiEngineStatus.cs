namespace Agilent.Cdf.Api.ApplicationFramework
{
	/// <summary>
	/// A scpi engine status instance is created by an scpi engine by a call
	/// to GetStatus() and provides information "about" the Scpi Engine used
	/// to determine whether the GUI should provide access to the multi-control
	/// plane features or not.
	/// </summary>
	public class ScpiEngineStatus
	{
        /// <summary>
        /// Every server starts with a default status object, so the getters never return null
        /// unless an internal setter assigns one.
        /// </summary>
        private ScpiServerStatus m_telnetServerStatus = new ScpiServerStatus();

        private ScpiServerStatus m_socketsServerStatus = new ScpiServerStatus();

        private ScpiServerStatus m_lanServerStatus = new ScpiServerStatus();

        private ScpiServerStatus m_gpibServerStatus = new ScpiServerStatus();

        private ScpiServerStatus m_usbServerStatus = new ScpiServerStatus();

        /// <summary>
        /// A readonly scpi server status property that provides information about
        /// the telnet server
        /// </summary>
        /// <remarks>
        /// Api use only.
        /// Should only be called by scpiengine classes
        /// </remarks>
        public ScpiServerStatus TelnetServerStatus
        {
            get { return m_telnetServerStatus; }
            internal set { m_telnetServerStatus = value; }
        }

        /// <summary>
        /// A readonly scpi server status property that provides information about
        /// the socket server
        /// </summary>
        /// <remarks>
        /// Api use only.
        /// Should only be called by scpiengine classes
        /// </remarks>
        public ScpiServerStatus SocketServerStatus
        {
            get { return m_socketsServerStatus; }
            internal set { m_socketsServerStatus = value; }
        }

        /// <summary>
        /// A readonly scpi server status property that provides information about
        /// the VXI11 lan protocol server
        /// </summary>
        /// <remarks>
        /// Api use only.
        /// Should only be called by scpiengine classes
        /// </remarks>
        public ScpiServerStatus LanServerStatus
        {
            get { return m_lanServerStatus; }
            internal set { m_lanServerStatus = value; }
        }

        /// <summary>
        /// A readonly scpi server status property that provides information about
        /// the GPIB server
        /// </summary>
        /// <remarks>
        /// Api use only.
        /// Should only be called by scpiengine classes
        /// </remarks>
        public ScpiServerStatus GpibServerStatus
        {
            get { return m_gpibServerStatus; }
            internal set { m_gpibServerStatus = value; }
        }

        /// <summary>
        /// A readonly scpi server status property that provides information about
        /// the USB server
        /// </summary>
        /// <remarks>
        /// Api use only.
        /// Should only be called by scpiengine classes
        /// </remarks>
        public ScpiServerStatus UsbServerStatus
        {
            get { return m_usbServerStatus; }
            internal set { m_usbServerStatus = value; }
        }
    }

}
