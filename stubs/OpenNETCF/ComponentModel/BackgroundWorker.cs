// Stand-in for OpenNETCF's BackgroundWorker (served by no registry): the members src/ calls, handed on to
// System.ComponentModel.BackgroundWorker.
namespace OpenNETCF.ComponentModel
{
    /// <summary>
    /// Runs an operation on a separate thread.
    /// </summary>
    public class BackgroundWorker : System.ComponentModel.BackgroundWorker
    {
        private RunWorkerCompletedEventHandler m_runWorkerCompleted;

        /// <summary>Creates the worker.</summary>
        public BackgroundWorker()
        {
            base.RunWorkerCompleted += OnBaseRunWorkerCompleted;
        }

        /// <summary>Raised when the operation has completed, been cancelled or thrown.</summary>
        public new event RunWorkerCompletedEventHandler RunWorkerCompleted
        {
            add { m_runWorkerCompleted += value; }
            remove { m_runWorkerCompleted -= value; }
        }

        private void OnBaseRunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            RunWorkerCompletedEventHandler handler = m_runWorkerCompleted;
            if (handler != null)
            {
                // Result throws when the work failed or was cancelled.
                object result = (e.Error == null && !e.Cancelled) ? e.Result : null;
                handler(this, new RunWorkerCompletedEventArgs(result, e.Error, e.Cancelled));
            }
        }
    }
}
