using System;

using Agilent.Cdf.Api.UI.Scpi.IO;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
	/// <summary>
	/// This class is a container that wraps the SocketServer object.
	/// </summary>
	public class Lan488Server : Ieee488Server
	{
		/// <summary>
		/// When this flag is true, this instance starts the SICL-LAN server in its constructor and
		/// stops it again in Dispose.
		/// </summary>
		private bool m_manageSiclland;

        /// <summary>
        /// Short-hand constructor.
        /// </summary>
        /// <param name="scpiParser">A <see cref="ScpiParser"/> object that we are listening for writes on.</param>
        /// <param name="instrumentName">A string representing the name of the instrument.</param>
        /// <param name="instrumentLogicalUnit">An identifier that is unique to this instrument.</param>
        /// <param name="gpibName">A string representing the name of the GPIB interface associated with this driver.</param>
        /// <param name="gpibLogicalUnit">An identifier that is unique to this GPIB instance.</param>
        /// <param name="gpibBusAddress">This driver's GPIB primary bus address.</param>
        /// <param name="inputBufferSize">An input buffer size, in bytes.</param>
        /// <param name="outputBufferSize">An output buffer size, in bytes.</param>
        /// <param name="maxConnections">The maximum number of connection allowed for this instrument.</param>
        public Lan488Server
			(
			ScpiParser scpiParser,
			string instrumentName,
			int instrumentLogicalUnit,
			string gpibName,
			int gpibLogicalUnit,
			short gpibBusAddress,
			short inputBufferSize,
			short outputBufferSize,
			short maxConnections
			)
            :
            this(scpiParser, instrumentName, instrumentLogicalUnit, gpibName, gpibLogicalUnit, gpibBusAddress, inputBufferSize, outputBufferSize, maxConnections, false)
        {
		}

        /// <summary>
        /// Long-hand constructor.
        /// </summary>
        /// <param name="scpiParser">A <see cref="ScpiParser"/> object that we are listening for writes on.</param>
        /// <param name="instrumentName">A string representing the name of the instrument.</param>
        /// <param name="instrumentLogicalUnit">An identifier that is unique to this instrument.</param>
        /// <param name="gpibName">A string representing the name of the GPIB interface associated with this driver.</param>
        /// <param name="gpibLogicalUnit">An identifier that is unique to this GPIB instance.</param>
        /// <param name="gpibBusAddress">This driver's GPIB primary bus address.</param>
        /// <param name="inputBufferSize">An input buffer size, in bytes.</param>
        /// <param name="outputBufferSize">An output buffer size, in bytes.</param>
        /// <param name="maxConnections">The maximum number of connection allowed for this instrument.</param>
		/// <param name="manageSiclland">
		/// Set to true if this class is responsible to start and stop the SICL-LAN server.
		/// </param>
		public Lan488Server
			(
			ScpiParser scpiParser,
			string instrumentName,
			int instrumentLogicalUnit,
			string gpibName,
			int gpibLogicalUnit,
			short gpibBusAddress,
			short inputBufferSize,
			short outputBufferSize,
			short maxConnections,
			bool manageSiclland
			)
		{
			m_manageSiclland = manageSiclland;
            // This null check runs after the flag is stored but before any server is started, so a
            // null parser leaves nothing running.
            if (scpiParser == null) { throw new ArgumentNullException("scpiParser"); }

            if (m_manageSiclland)
			{
				StartSiclLanServer();
			}

            Lan488Stream stream = new Lan488Stream(scpiParser.Tree.StatusSystem, instrumentName, instrumentLogicalUnit, gpibName, gpibLogicalUnit, gpibBusAddress, inputBufferSize, outputBufferSize, maxConnections);
            // The connection thread is started from the constructor, so the server is live as soon
            // as construction returns.
            CreateThreadNow(stream, "VXI-11/SICL-LAN connection thread", scpiParser);
		}

        /// <summary>
        /// Releases all resources used by this <see cref="Lan488Server"/>.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			// The finally block makes sure base disposal still runs if stopping the server throws.
			try
			{
				if (m_manageSiclland)
				{
					StopSiclLanServer();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

        private static void StartSiclLanServer()
        {
        }

        private static void StopSiclLanServer()
        {
        }
    }
}
