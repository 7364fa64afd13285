/*
 * Forwards each IProxy call unchanged to the process-wide PhysicsServer.Instance, so a client in
 * the same process reaches the server by direct calls, with results and exceptions passed straight
 * back. Calls on action requests go to the server methods with the Async suffix, while calls on
 * data requests go to the plain ones.
 */
using System;
using Agilent.Cdf.Api.Physics.Server;

namespace Agilent.Cdf.Api.Physics.Client
{
    /// <summary>
    /// The proxy of the physics server in this process: each call goes to PhysicsServer.Instance.
    /// </summary>
    internal class LocalProxy : IProxy
    {
        public Ticket SubmitNewRequest(IDataRequest request)
        {
            return PhysicsServer.Instance.SubmitNewRequest(request);
        }

        public void ModifyExistingRequest(Ticket ticket, IDataRequest request)
        {
            PhysicsServer.Instance.ModifyExistingRequest(ticket, request);
        }

        public Ticket SubmitNewActionRequest(IActionRequest actionRequest)
        {
            // Unlike SubmitNewRequest this uses the server's Async submit; the returned ticket is
            // what ModifyExistingActionRequest, RepeatExistingActionRequest and Abort later take.
            return PhysicsServer.Instance.SubmitNewActionRequestAsync(actionRequest);
        }

        public void ModifyExistingActionRequest(Ticket ticket, IActionRequest actionRequest)
        {
            PhysicsServer.Instance.ModifyExistingActionRequestAsync(ticket, actionRequest);
        }

        public void RepeatExistingActionRequest(Ticket ticket)
        {
            PhysicsServer.Instance.RepeatExistingActionRequestAsync(ticket);
        }

        public object QueryCapability(IActionRequest actionRequest)
        {
            return PhysicsServer.Instance.QueryCapability(actionRequest);
        }

        public void Abort(RequestName name, Ticket ticket)
        {
            PhysicsServer.Instance.Abort(name, ticket);
        }

        /// <summary>
        /// Suspends the whole server rather than one request, since no name or ticket is passed.
        /// </summary>
        public void Suspend()
        {
            PhysicsServer.Instance.Suspend();
        }

        public void Resume()
        {
            PhysicsServer.Instance.Resume();
        }

        /// <summary>
        /// Reserve and Unreserve take a request name, not a ticket, so they concern a kind of
        /// request rather than one submission.
        /// </summary>
        public void Reserve(RequestName name)
        {
            PhysicsServer.Instance.Reserve(name);
        }

        public void Unreserve(RequestName name)
        {
            PhysicsServer.Instance.Unreserve(name);
        }

        public void AddCompleteEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            PhysicsServer.Instance.AddCompleteEvent(action, handler);
        }

        public void RemoveCompleteEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            PhysicsServer.Instance.RemoveCompleteEvent(action, handler);
        }

        public void AddProgressChangedEvent(IActionRequest action, EventHandler<PhysicsIncrementalResultsChangedEventArgs> handler)
        {
            PhysicsServer.Instance.AddProgressChangedEvent(action, handler);
        }

        public void RemoveProgressChangedEvent(IActionRequest action, EventHandler<PhysicsIncrementalResultsChangedEventArgs> handler)
        {
            PhysicsServer.Instance.RemoveProgressChangedEvent(action, handler);
        }

        /// <summary>
        /// The server has one capability event for all clients, so the request is not passed on.
        /// </summary>
        public void AddCapabilityChangedEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            PhysicsServer.Instance.AddCapabilityChangedEvent(handler);
        }

        /// <summary>
        /// As in AddCapabilityChangedEvent the action is not passed on, so the handler is removed
        /// whatever request it comes with.
        /// </summary>
        public void RemoveCapabilityChangedEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            PhysicsServer.Instance.RemoveCapabilityChangedEvent(handler);
        }
    }
}
