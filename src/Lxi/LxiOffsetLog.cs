using Agilent.Cdf.Core.Lxi.Web.ComServer.Interop;

namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// The LXI time offset log object handed to the LXI web server.
    /// </summary>
    internal class LxiOffsetLog : ILxiOffsetLog
    {
        private LxiDioMngr m_lxiDioMngr;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lxiDioMngr">Built as part of LxiDio</param>
        internal LxiOffsetLog(LxiDioMngr lxiDioMngr)
        {
            m_lxiDioMngr = lxiDioMngr;
        }
    }
}
