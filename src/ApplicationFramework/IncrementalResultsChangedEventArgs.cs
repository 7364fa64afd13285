using System.ComponentModel;

namespace Agilent.Cdf.Api.ApplicationFramework
{
    /// <summary>
    /// Progress of a background worker together with the results it has so far.
    /// </summary>
    public class IncrementalResultsChangedEventArgs : ProgressChangedEventArgs
    {
        private object m_incrementalResults;

        public IncrementalResultsChangedEventArgs(int progressPercentage, object incrementalResults, object userState)
            : base(progressPercentage, userState)
        {
            m_incrementalResults = incrementalResults;
        }

        /// <summary>
        /// The results reported with this progress.
        /// </summary>
        public object IncrementalResults
        {
            get { return m_incrementalResults; }
        }
    }
}
