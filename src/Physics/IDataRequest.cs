using System.Collections.ObjectModel;

namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// A request as the physics server keeps it: its ticket, the tickets of the requests it
    /// refers to, and a copy of itself for the server to store.
    /// </summary>
    public interface IDataRequest
    {
        /// <summary>
        /// Gets or sets the ticket of the request.
        /// </summary>
        Ticket Id { get; set; }

        /// <summary>
        /// Gets the RequestIds of the requests this request refers to.
        /// </summary>
        Collection<int> ReferencingTickets { get; }

        /// <summary>
        /// Copies the request.
        /// </summary>
        IDataRequest Clone();
    }
}
