// Stand-in for OpenNETCF's RunWorkerCompletedEventHandler (served by no registry).
namespace OpenNETCF.ComponentModel
{
    /// <summary>Handles the RunWorkerCompleted event.</summary>
    public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);
}
