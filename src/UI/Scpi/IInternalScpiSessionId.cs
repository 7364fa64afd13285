/*
 * The internal interface re-declares ScpiStream with new to add a setter beside the public getter.
 */
namespace Agilent.Cdf.Api.UI.Scpi {
    interface IInternalScpiSessionId : IScpiSessionId {
        new ScpiStream ScpiStream { get; set; }
    }
}
