namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// A request that the physics server runs with the algorithm registered under its name.
    /// </summary>
    public interface IActionRequest : IDataRequest
    {
        /// <summary>
        /// Gets the name under which the algorithm is registered.
        /// </summary>
        RequestName Name { get; }

        /// <summary>
        /// Gets or sets whether the run repeats the previous one without preexecuting again.
        /// </summary>
        bool RepeatingRequest { get; set; }
    }
}
