// Stand-in for the LXI web COM server's interop interface ILxiPrecisionTime (members src/ implements).
namespace Agilent.Cdf.Core.Lxi.Web.ComServer.Interop
{
    /// <summary>
    /// The precision time (IEEE 1588) page's data.
    /// </summary>
    public interface ILxiPrecisionTime
    {
        /// <summary>The summary values of the precision time page.</summary>
        object[] SummaryData();
    }
}
