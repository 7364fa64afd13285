namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// A status item the <see cref="ScpiDebugger"/> logged, with the position in the program
    /// message where it arose.
    /// </summary>
    public class StatusInfo
    {
        private int m_statusPosition;
        private StatusQueueItem m_statusItem;

        public StatusInfo(int position, StatusQueueItem statusItem)
        {
            m_statusPosition = position;
            m_statusItem = statusItem;
        }

        /// <summary>
        /// The number of program message characters parsed when the item arose.
        /// </summary>
        public int StatusPosition
        {
            get { return m_statusPosition; }
        }

        /// <summary>
        /// The status item.
        /// </summary>
        public StatusQueueItem StatusItem
        {
            get { return m_statusItem; }
        }
    }
}
