namespace Agilent.Cdf.Api.UI.Scpi {
    /// <summary>
    /// Public interface for a ScpiSessionId.  ScpiSessionId itself contains
    /// a bunch of internal members, so this interface is simply here to represent
    /// the handle to the ScpiStream as the only truly public member.
    /// </summary>
    public interface IScpiSessionId {
        /// <summary>
        /// The ScpiStream object represented by this Id object.
        /// </summary>
        ScpiStream ScpiStream { get; }
    }
}
