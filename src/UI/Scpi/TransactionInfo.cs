using System.Collections.Generic;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// One program message as the <see cref="ScpiDebugger"/> logs it: the command text, the
    /// response and the status items it raised.
    /// </summary>
    public class TransactionInfo
    {
        private string m_programMessage;
        private string m_response;
        private ICollection<StatusInfo> m_statuses;

        public TransactionInfo(string programMessage, string response, ICollection<StatusInfo> statuses)
        {
            m_programMessage = programMessage;
            m_response = response;
            m_statuses = statuses;
        }

        /// <summary>
        /// The program message as received.
        /// </summary>
        public string ProgramMessage
        {
            get { return m_programMessage; }
        }

        /// <summary>
        /// The response sent back.
        /// </summary>
        public string Response
        {
            get { return m_response; }
        }

        /// <summary>
        /// The status items the message raised, in order.
        /// </summary>
        public ICollection<StatusInfo> Statuses
        {
            get { return m_statuses; }
        }
    }
}
