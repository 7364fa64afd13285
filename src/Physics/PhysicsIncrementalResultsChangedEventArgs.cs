using Agilent.Cdf.Api.ApplicationFramework;

namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// Progress of a running request on the physics server, with the results so far and the
    /// ticket of the request.
    /// </summary>
    public class PhysicsIncrementalResultsChangedEventArgs : IncrementalResultsChangedEventArgs
    {
        private Ticket m_userState;

        /// <summary>
        /// Creates the arguments of a progress report.
        /// </summary>
        /// <param name="progressPercentage">The overall progress of the request in percent.</param>
        /// <param name="incrementalResults">The results so far.</param>
        /// <param name="userState">The ticket of the request.</param>
        public PhysicsIncrementalResultsChangedEventArgs(int progressPercentage, object incrementalResults, Ticket userState)
            : base(progressPercentage, incrementalResults, null)
        {
            m_userState = userState;
        }

        /// <summary>
        /// Gets the ticket of the request.
        /// </summary>
        public new Ticket UserState
        {
            get { return m_userState; }
        }
    }
}
