namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// Tells whether the stream now requests service (the RQS bit of its status byte).
    /// </summary>
    public class ServiceRequestEventArgs : SessionIdEventArgs
    {
        private bool m_requestService;

        public ServiceRequestEventArgs(SessionId sessionId, bool requestService)
            : base(sessionId)
        {
            m_requestService = requestService;
        }

        /// <summary>
        /// True when service is requested.
        /// </summary>
        public bool RequestService
        {
            get { return m_requestService; }
        }
    }
}
