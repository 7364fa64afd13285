using System;
using System.ComponentModel;

namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// The end of a request on the physics server: its result, its error, or its cancellation,
    /// with the ticket of the request.
    /// </summary>
    public class PhysicsWorkerCompletedEventArgs : RunWorkerCompletedEventArgs
    {
        private Ticket m_userState;

        /// <summary>
        /// Creates the arguments of a completion.
        /// </summary>
        /// <param name="result">The result of the request.</param>
        /// <param name="error">The error that ended the request, or null.</param>
        /// <param name="cancelled">Whether the request was aborted.</param>
        /// <param name="userState">The ticket of the request.</param>
        public PhysicsWorkerCompletedEventArgs(object result, Exception error, bool cancelled, Ticket userState)
            : base(result, error, cancelled)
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
