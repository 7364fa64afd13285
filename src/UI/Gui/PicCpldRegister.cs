/*
 * Six register names, with implicit values zero through five in declaration order.
 */
namespace Agilent.Cdf.Api.UI.Gui {
    public enum PicCpldRegister {
        Control,
        KeyboardScan,
        Rpg,
        Audio,
        Display,
        Led
    }
}
