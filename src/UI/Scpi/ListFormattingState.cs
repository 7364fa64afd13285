/*
 * Formatting stages in order: starting, in progress, finished; StartingFormatting is default.
 */
namespace Agilent.Cdf.Api.UI.Scpi {
    public enum ListFormattingState {
        StartingFormatting,
        FormattingInProgress,
        FinishedFormatting
    }
}
