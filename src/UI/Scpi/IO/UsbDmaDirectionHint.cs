namespace Agilent.Cdf.Api.UI.Scpi.IO {
    /// <summary>
    /// UsbDmaDirectionHint is the hint for which direction to use when the device I/O
    /// is known to be capable of the same bandwidth in both directions.  Otherwise
    /// you should pass UsbDmaDirectionHint.Default here, and the system will select
    /// the faster direction for improved performance.  This is why there is no option
    /// to always use "transmit" direction in this enum.
    /// </summary>
    public enum UsbDmaDirectionHint {
        /// <summary>
        /// Default means we'll attempt to determine which direction will be faster in
        /// the actual I/O situation, and use the receive DMA engine if it's available
        /// and will be faster than transmit (if it's not available, we'll just use
        /// transmit or GPIF-buffered I/O).
        /// </summary>
        Default = 0,
        /// <summary>
        /// PreferReceive means that even if receive is slower than transmit for
        /// whatever reason, then receive DMA will always be used if it's available.
        /// If not available, we'll fall back to transmit, etc.
        /// </summary>
        PreferReceive,
        /// <summary>
        /// PreferTransmit means that even if transmit is slower than receive for
        /// whatever reason, then transmit DMA will always be used if it's available.
        /// If not available, we'll fall back to receive, etc.
        /// </summary>
        PreferTransmit
    }
}
