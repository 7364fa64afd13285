using System;
using System.Diagnostics.CodeAnalysis;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.Scpi.IO;

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
    /// <summary>
    /// A GPIB server.  This class controls and encapsulates a SCPI GPIB server.
    /// </summary>
    public class Gpib488Server : Ieee488Server
    {
        private Gpib488Stream m_stream;
        /// <summary>
        /// Constructs a Gpib488Server
        /// </summary>
        /// <param name="scpiParser">Used for processing commands</param>
        /// <param name="cardNumber">The hardware card that using for connection</param>
        /// <param name="gpibBusAddress">The bus address for this instrument, normally 1-30</param>
        /// <param name="inputBufferSize">Buffer size of the input</param>
        /// <param name="outputBufferSize">Buffer size of the output</param>
        public Gpib488Server(ScpiParser scpiParser, int cardNumber, [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "short")] short gpibBusAddress, [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "short")] short inputBufferSize, [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "short")] short outputBufferSize)
        {
            if (scpiParser == null)
            {
                throw new ArgumentNullException("scpiParser");
            }
            // One stream serves the bus address on the given card; it is created before the thread
            // that reads from it.
            m_stream = new Gpib488Stream(scpiParser.Tree.StatusSystem, cardNumber, gpibBusAddress, inputBufferSize, outputBufferSize);
            // The connection thread starts immediately, so the constructor returns with the server
            // already listening.
            CreateThreadNow(m_stream, "GPIB connection thread", scpiParser);
        }

        [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "byte")]
        public byte GpibBusAddress
        {
            get
            {
                return m_stream.GpibBusAddress;
            }
            // The new address is handed straight to the live stream, so it takes effect on the
            // running connection.
            set
            {
                m_stream.GpibBusAddress = value;
            }
        }
    }
}
