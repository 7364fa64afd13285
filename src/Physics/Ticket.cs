using System;

namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// Identifies one request on the physics server: the RequestId the server issues (0 until the
    /// request is submitted) and the SubmissionId the client gives each submission.
    /// </summary>
    public struct Ticket
    {
        private int m_requestId;
        private object m_submissionId;

        /// <summary>
        /// Creates a ticket for a request and one of its submissions.
        /// </summary>
        /// <param name="requestId">The id issued by the server, 0 for a request not yet submitted.</param>
        /// <param name="submissionId">The client's id of the submission, may be null.</param>
        public Ticket(int requestId, object submissionId)
        {
            m_requestId = requestId;
            m_submissionId = submissionId;
        }

        /// <summary>
        /// Gets or sets the id the server issued to the request.
        /// </summary>
        public int RequestId
        {
            get { return m_requestId; }
            set { m_requestId = value; }
        }

        /// <summary>
        /// Gets or sets the client's id of one submission of the request.
        /// </summary>
        public object SubmissionId
        {
            get { return m_submissionId; }
            set { m_submissionId = value; }
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is Ticket && this == (Ticket)obj;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return m_requestId ^ (m_submissionId == null ? 0 : m_submissionId.GetHashCode());
        }

        /// <summary>
        /// Two tickets are equal when both the request and the submission ids are equal.
        /// </summary>
        public static bool operator ==(Ticket left, Ticket right)
        {
            return left.m_requestId == right.m_requestId && Object.Equals(left.m_submissionId, right.m_submissionId);
        }

        /// <summary>
        /// Two tickets differ when the request or the submission ids differ.
        /// </summary>
        public static bool operator !=(Ticket left, Ticket right)
        {
            return !(left == right);
        }
    }
}
