/*
 * Declares the calls a client makes on one physics server: requests go in as IDataRequest or
 * IActionRequest and come back named by a Ticket, which later calls such as modify, repeat and
 * abort use to point at the same request, while event handlers are added and removed per action
 * request.
 */
using System;

namespace Agilent.Cdf.Api.Physics.Client
{
    /// <summary>
    /// The way a client reaches a physics server; ProxyManager hands out one per server.
    /// </summary>
    internal interface IProxy
    {
        Ticket SubmitNewRequest(IDataRequest request);
        void ModifyExistingRequest(Ticket ticket, IDataRequest request);
        Ticket SubmitNewActionRequest(IActionRequest actionRequest);
        void ModifyExistingActionRequest(Ticket ticket, IActionRequest actionRequest);
        /// <summary>
        /// Takes no request, only the ticket that SubmitNewActionRequest returned, to name the run
        /// to repeat.
        /// </summary>
        void RepeatExistingActionRequest(Ticket ticket);
        object QueryCapability(IActionRequest actionRequest);
        void Abort(RequestName name, Ticket ticket);
        void Suspend();
        void Resume();
        void Reserve(RequestName name);
        void Unreserve(RequestName name);
        void AddCompleteEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler);
        void RemoveCompleteEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler);
        void AddProgressChangedEvent(IActionRequest action, EventHandler<PhysicsIncrementalResultsChangedEventArgs> handler);
        void RemoveProgressChangedEvent(IActionRequest action, EventHandler<PhysicsIncrementalResultsChangedEventArgs> handler);
        void AddCapabilityChangedEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler);
        void RemoveCapabilityChangedEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler);
    }
}
