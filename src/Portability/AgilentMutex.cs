using OpenNETCF.Threading;

namespace Agilent.Cdf.Api.Portability
{
    /// <summary>
    /// Creates the named mutexes that guard resources shared between programs.
    /// </summary>
    internal static class AgilentMutex
    {
        /// <summary>
        /// Creates or opens the named mutex.
        /// </summary>
        public static Mutex2 Create(bool initiallyOwned, string name)
        {
            return new Mutex2(initiallyOwned, name);
        }
    }
}
