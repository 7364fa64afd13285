/*
 * Three lockout levels; None comes first, so default(Lockout) is None.
 */
namespace Agilent.Cdf.Api.UI.Gui {
    public enum Lockout {
        None,
        AllButLocal,
        All
    }
}
