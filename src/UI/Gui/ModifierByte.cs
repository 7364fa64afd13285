namespace Agilent.Cdf.Api.UI.Gui {
    /// <summary>
    /// One bit for each modifier key, so keys combine with OR. For example, LeftCtrl plus
    /// RightShift gives 0x21.
    /// </summary>
    internal enum ModifierByte {
        None = 0,
        LeftCtrl = 1 << 0,     // 01h
        LeftShift = 1 << 1,     // 02h
        LeftAlt = 1 << 2,     // 04h
        LeftGui = 1 << 3,     // 08h
        RightCtrl = 1 << 4,     // 10h
        RightShift = 1 << 5,     // 20h
        RightAlt = 1 << 6,     // 40h
        RightGui = 1 << 7,     // 80h
    }
}
