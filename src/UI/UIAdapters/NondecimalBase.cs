namespace Agilent.Cdf.Api.UI.UIAdapters {
    /// <summary>
    /// NondecimalBase is used to indicate the base of numbers within nondecimal numeric for
    /// the SCPI program language.
    /// </summary>
    public enum NondecimalBase {
        /// <summary>
        /// None indicates that there is no base to the number (for example, using the SCPI
        /// ON_OFF parser against a port command with ON/OFF/1/0).  Do not confuse this
        /// with decimal numeric, which insists that it has a base of decimal always.
        /// </summary>
        None = 0,
        /// <summary>
        /// Binary indicates the number will start with a #B prefix.
        /// </summary>
        Binary = 1,
        /// <summary>
        /// Octal indicates the number will start with a #Q prefix.
        /// </summary>
        Octal = 3,
        /// <summary>
        /// Hexadecimal indicates the number will start with a #H prefix.
        /// </summary>
        Hexadecimal = 4
    }
}
