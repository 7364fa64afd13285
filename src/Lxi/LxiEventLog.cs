using Agilent.Cdf.Core.Lxi.Web.ComServer.Interop;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// The LXI event log object handed to the LXI web server.
    /// </summary>
    internal class LxiEventLog : ILxiEventLog
    {
        private LxiDioMngr m_lxiDioMngr;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lxiDioMngr">Built as part of LxiDio</param>
        internal LxiEventLog(LxiDioMngr lxiDioMngr)
        {
            m_lxiDioMngr = lxiDioMngr;
        }
    }
}
