namespace Agilent.Cdf.Api.UI.Gui {
    /// <summary>
    /// A key that the panel sends as a 16-bit unique code.
    /// </summary>
    public class UniqueKey : AgilentFrontPanelKey {
        private byte m_leastSignificantByte;
        private byte m_mostSignificantByte;

        /// <summary>
        /// Makes a unique key with code 0.
        /// </summary>
        public UniqueKey() : base(KeyType.Unique) {
        }

        /// <summary>
        /// The low byte of the code.
        /// </summary>
        public byte LeastSignificantByte {
            get { return m_leastSignificantByte; }
            set { m_leastSignificantByte = value; }
        }

        /// <summary>
        /// The high byte of the code.
        /// </summary>
        public byte MostSignificantByte {
            get { return m_mostSignificantByte; }
            set { m_mostSignificantByte = value; }
        }
    }
}
