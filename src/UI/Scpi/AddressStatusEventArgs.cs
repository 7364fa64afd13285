namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// The eight bits of the address or remote/local status the driver reports for a stream.
    /// </summary>
    public class AddressStatusEventArgs : SessionIdEventArgs
    {
        private bool[] m_statusBits;

        /// <summary>
        /// Creates the arguments from the status bits, bit 0 (value 1) first.
        /// </summary>
        public AddressStatusEventArgs(SessionId sessionId, bool bit0, bool bit1, bool bit2, bool bit3,
            bool bit4, bool bit5, bool bit6, bool bit7)
            : base(sessionId)
        {
            m_statusBits = new bool[] { bit0, bit1, bit2, bit3, bit4, bit5, bit6, bit7 };
        }

        /// <summary>
        /// The status bits, bit 0 (value 1) first.
        /// </summary>
        public bool[] StatusBits
        {
            get { return (bool[])m_statusBits.Clone(); }
        }
    }
}
