namespace Agilent.Cdf.Api.UI.Gui {
    /// <summary>
    /// The address space of a front-panel write or read cycle, sent as one byte after the
    /// address. IO is the space of the PIC mailboxes and the CPLD registers, such as the LED.
    /// </summary>
    public enum IOSpace : byte {
        Memory = 0,
        IO = 1
    }
}
