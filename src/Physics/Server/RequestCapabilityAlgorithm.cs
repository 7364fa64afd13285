namespace Agilent.Cdf.Api.Physics.Server
{
    /// <summary>
    /// The built-in algorithm of RequestName.RequestCapabilityAction: it answers the names of the
    /// requests the server can run.
    /// </summary>
    internal class RequestCapabilityAlgorithm : Algorithm
    {
        /// <summary>
        /// Completes the request with the names of the registered requests.
        /// </summary>
        public override void Execute()
        {
            PhysicsServer.Instance.NotifyCompletion(
                new PhysicsWorkerCompletedEventArgs(QueryCapability(), null, false, TicketOfReferredRequest));
        }

        /// <summary>
        /// Answers the names of the registered requests.
        /// </summary>
        public override object QueryCapability()
        {
            return new RequestCapability(PhysicsServer.Instance.GetRequestCapabilityList());
        }
    }
}
