namespace Agilent.Cdf.Api.Lxi
{
    /// <summary>
    /// The LXI digital I/O and trigger manager, one per process, handed to the objects the LXI web
    /// server reaches.
    /// </summary>
    internal sealed class LxiDioMngr
    {
        private static readonly LxiDioMngr s_instance = new LxiDioMngr();

        private LxiDioMngr()
        {
        }

        /// <summary>
        /// The manager of this process
        /// </summary>
        internal static LxiDioMngr Instance
        {
            get { return s_instance; }
        }
    }
}
