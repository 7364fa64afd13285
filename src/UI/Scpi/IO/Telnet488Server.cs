using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.Scpi.IO;
using Agilent.Cdf.Api.Portability;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// A Telnet socket server.  This class controls and encapsulates a SCPI Telnet server using the SACL
	/// telnet protocol on port 5024 by default (5024 is the standard SCPI port).
	/// </summary>
	public class Telnet488Server : TelnetSocketServer
	{
		/// <summary>
		/// The standard SCPI Telnet port.
		/// </summary>
		public const int StandardScpiTelnetPortNumber = 5024;

		/// <summary>
		/// This class is for managing native methods in commonly distributed unmanaged libraries.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
        [HostProtection(SecurityAction.LinkDemand, Synchronization = true, MayLeakOnAbort = false)]
        private class NativeMethods
        {
            [DllImport("Agilent.Cdf.Api.Unmanaged.dll")]
            internal static unsafe extern int TelnetOpen(
                [In] int portNumber,
                [In] int maxBufferSize,
                [In] [MarshalAs(UnmanagedType.Bool)] bool keepAlive,
                [In] TelnetSocketServer.TelnetSocketDriverConnectEventHandler telnetConnectDelegate,
                [In] int connectData,
                int* openStatus);

            [DllImport("Agilent.Cdf.Api.Unmanaged.dll")]
            internal static extern int TelnetServerClose([In] int telnetServerHandle);
            
            private NativeMethods()
            {
            }
        }
		
		/// <summary>
		/// Constructs a Telnet Server
		/// </summary>
		/// <param name="scpiParser">The ScpiParser used to process commands</param>
		/// <param name="portNumber">The port that the Telnet server will use</param>
		/// <param name="maxBufferSize">The buffer size passed to the driver</param>
		[SuppressMessage("Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable")]
		[SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage")]
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Agilent.Cdf.Api.UI.Scpi.IO.Telnet488Server.#ctor(Agilent.Cdf.Api.UI.Scpi.ScpiParser,System.String,System.Int32,System.Int32,System.Boolean)")]
		public unsafe Telnet488Server(ScpiParser scpiParser, string welcomeMessage, int portNumber, int maxBufferSize, bool keepAlive) : base(scpiParser, welcomeMessage)
		{
            if (scpiParser == null)
            {
                throw new ArgumentNullException("scpiParser");
            }
			int openStatus;
			// The delegate passed here is this instance's DriverConnecting, so the server must
			// stay alive for as long as the native driver may call back.
			int handle = NativeMethods.TelnetOpen(portNumber, maxBufferSize, keepAlive, this.DriverConnecting, 0, &openStatus);
            // Any nonzero status counts as failure. The handle is not stored, so CloseServer is
            // never called for a server that failed to open.
            if (openStatus!=0)
            {
                //don't call close with a bad handle
                handle=0;
                throw Utilities.CreateArgumentOutOfRangeException(nameof(openStatus), openStatus, "Telnet driver open routine returned bad openStatus: " + OpenStatusToString(openStatus));
            }
            ServerHandle = handle;
		}
        /// <summary>
        /// A nonzero close status is raised as an exception that carries that status.
        /// </summary>
        protected override void CloseServer(int driverHandle)
        {
            int closeStatus = NativeMethods.TelnetServerClose(driverHandle);
            if (closeStatus != 0)
            {
                throw Utilities.CreateArgumentOutOfRangeException(nameof(closeStatus), closeStatus, "Telnet server close routine returned bad status: " + OpenStatusToString(closeStatus));
            }
        }
        protected override Ieee488Stream OpenStream(ScpiParser scpiParser, int handle, bool connecting)
        {
            // Each connection gets its own adapter around the driver's connection handle.
            LdsIoAdapter gpibIo = new LdsTelnetAdapter(handle);
            return new Telnet488Stream(scpiParser.Tree.StatusSystem, gpibIo, connecting);
        }
	}
}
