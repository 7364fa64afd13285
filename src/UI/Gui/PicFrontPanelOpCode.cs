/*
 * Operation codes stored as single bytes with explicit values, so each member keeps its number
 * regardless of declaration order.
 */
namespace Agilent.Cdf.Api.UI.Gui {
    internal enum PicFrontPanelOpCode : byte {
        ReadVersion = 0x00,
        ReadFlash = 0x01,
        WriteFlash = 0x02,
        EraseFlash = 0x03,
        ReadEepromData = 0x04,
        WriteEepromData = 0x05,
        ReadConfiguration = 0x06,
        WriteConfiguration = 0x07,
        UpdateLed = 0x32,
        Reset = 0xFF
    }
}
