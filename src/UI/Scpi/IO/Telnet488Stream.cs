using System;
using System.Runtime;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
    /// <summary>
    /// Implements the protocol stream's Telnet/VXI-11 features.
    /// </summary>
    public class Telnet488Stream : Ieee488Stream
    {
        internal Telnet488Stream(StatusSystem statusSystem, LdsIoAdapter handle, bool connecting)
            : base("Telnet", statusSystem, handle, connecting)
        {
        }

		/// <summary>
		/// Gets the telnet prompt.
		/// </summary>
		public string TelnetPrompt
		{
			get
			{
                // The adapter returns an object, which the cast requires to be a string or null,
                // or an InvalidCastException follows.
                return (string)Adapter.Status(LdsIoAdapter.StatusCodes.TelnetPrompt);
			}
		}

        /// <summary>
        /// Gets the host name.
        /// </summary>
        public string HostName
        {
            get { return (string)Adapter.Status(LdsIoAdapter.StatusCodes.Hostname); }
        }

        /// <summary>
        /// This property has been deprecated.  Please use the IPAddress property instead.  Obsoleted in Beta on 14 Nov 2006.
        /// </summary>
        [Obsolete("This property has been deprecated.  Please use the IPAddress property instead.  Obsoleted in Beta on 14 Nov 2006.", false)]
        public string TcpIpAddress
        {
            get { return IPAddress; }
        }

        /// <summary>
        /// Gets the IP Address of the instrument connection (either Telnet or Vxi11).
        /// </summary>
        public string IPAddress
        {
            get { return (string)Adapter.Status(LdsIoAdapter.StatusCodes.IPAddress); }
        }

        /// <summary>
        /// Telnet cannot return to local.  No-op.
        /// </summary>
        public override void ReturnToLocal()
        {
            // No-op
        }
    }
}
