namespace Agilent.Cdf.Api.Physics.Server
{
    /// <summary>
    /// An algorithm the physics server runs for the requests registered under its name.
    /// </summary>
    public interface IAlgorithm
    {
        /// <summary>
        /// Runs the algorithm for the request in TicketOfReferredRequest.
        /// </summary>
        void Execute();

        /// <summary>
        /// Answers the capability of the algorithm.
        /// </summary>
        object QueryCapability();

        /// <summary>
        /// Prepares a run from the requests of the set.
        /// </summary>
        void Preexecute(RequestSet requestSet);

        /// <summary>
        /// Aborts the run of the request with the given ticket.
        /// </summary>
        void Abort(Ticket ticket);

        /// <summary>
        /// Pauses the running algorithm.
        /// </summary>
        void Suspend();

        /// <summary>
        /// Continues the algorithm after Suspend.
        /// </summary>
        void Resume();

        /// <summary>
        /// Gets or sets the ticket of the request the algorithm runs for.
        /// </summary>
        Ticket TicketOfReferredRequest { get; set; }
    }
}
