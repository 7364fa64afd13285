/*
 * Outcome of a request; None comes first, so default(ResponseStatus) is None.
 */
namespace Agilent.Cdf.Api.UI.Gui {
    public enum ResponseStatus {
        None,
        Success,
        NotImplemented,
        Failed
    }
}
