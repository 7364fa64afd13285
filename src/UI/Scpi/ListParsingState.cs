/*
 * Parsing stages, with ParsingFailed as an end state separate from FinishedParsing.
 */
namespace Agilent.Cdf.Api.UI.Scpi {
    public enum ListParsingState {
        StartingParsing,
        ParsingInProgress,
        FinishedParsing,
        ParsingFailed
    }
}
