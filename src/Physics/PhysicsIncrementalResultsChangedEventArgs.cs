using System.ComponentModel;

namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// Progress of a running request on the physics server, with the results so far and the
    /// ticket of the request.
    /// </summary>
    public class PhysicsIncrementalResultsChangedEventArgs : ProgressChangedEventArgs
    {
        private object m_incrementalResults;
        private Ticket m_userState;

        /// <summary>
        /// Creates the arguments of a progress report.
        /// </summary>
        /// <param name="progressPercentage">The overall progress of the request in percent.</param>
        /// <param name="incrementalResults">The results so far.</param>
        /// <param name="userState">The ticket of the request.</param>
        public PhysicsIncrementalResultsChangedEventArgs(int progressPercentage, object incrementalResults, Ticket userState)
            : base(progressPercentage, null)
        {
            m_incrementalResults = incrementalResults;
            m_userState = userState;
        }

        /// <summary>
        /// Gets the results so far.
        /// </summary>
        public object IncrementalResults
        {
            get { return m_incrementalResults; }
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
