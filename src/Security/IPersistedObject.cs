namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// An object kept in secure storage that may be dropped when a stream is full.
    /// </summary>
    public interface IPersistedObject
    {
        /// <summary>The object with the lowest priority is dropped first when a stream overflows.</summary>
        int Priority { get; }
    }
}
