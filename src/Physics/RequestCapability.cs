using System.Collections.ObjectModel;

namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// The names of the requests the physics server can run, the result of a
    /// RequestCapabilityAction and of a capability change.
    /// </summary>
    public class RequestCapability
    {
        private Collection<RequestName> m_requestNames;

        /// <summary>
        /// Creates the capability from the names of the requests.
        /// </summary>
        /// <param name="requestNames">The names of the requests the server can run.</param>
        public RequestCapability(Collection<RequestName> requestNames)
        {
            m_requestNames = requestNames;
        }

        /// <summary>
        /// Gets the names of the requests the server can run.
        /// </summary>
        public Collection<RequestName> RequestNames
        {
            get { return m_requestNames; }
        }
    }
}
