namespace Agilent.Cdf.Api.UI.Gui {
    /// <summary>
    /// Why the front panel sent an input report, from report byte 1. The values are the panel
    /// firmware's; zero is none of them, so a cleared report matches no reason.
    /// </summary>
    public enum InReportReason : byte {
        CommandResponseEvent = 1,
        RowColumnKeyPressEvent = 2,
        RpgSpinEvent = 3,
        UniqueEvent = 4,
        RawKeyPressEvent = 5
    }
}
