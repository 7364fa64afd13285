/*
 * Names the kinds of key input; None is first, so default(KeyType) is None.
 */
namespace Agilent.Cdf.Api.UI.Gui {
    public enum KeyType {
        None,
        Qwerty,
        RowColumn,
        Unique,
        Volume
    }
}
