// Stand-in for OpenNETCF's RunWorkerCompletedEventArgs (served by no registry).
using System;

namespace OpenNETCF.ComponentModel
{
    /// <summary>
    /// Data of the RunWorkerCompleted event.
    /// </summary>
    public class RunWorkerCompletedEventArgs : System.ComponentModel.RunWorkerCompletedEventArgs
    {
        /// <summary>Creates the event data.</summary>
        public RunWorkerCompletedEventArgs(object result, Exception error, bool cancelled)
            : base(result, error, cancelled)
        {
        }
    }
}
