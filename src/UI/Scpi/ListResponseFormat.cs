/*
 * Two layouts for a list response; AsciiList is first, hence default.
 */
namespace Agilent.Cdf.Api.UI.Scpi {
    public enum ListResponseFormat { AsciiList, DefiniteBlock }
}
