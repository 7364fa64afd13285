// Stand-in for OpenNETCF's Mutex2 (served by no registry): a named mutex, re-entrant on one thread,
// handed on to System.Threading.Mutex.
using System.Threading;

namespace OpenNETCF.Threading
{
    /// <summary>
    /// A named mutex.
    /// </summary>
    public class Mutex2
    {
        private readonly Mutex m_mutex;

        /// <summary>Creates or opens the named mutex.</summary>
        public Mutex2(bool initiallyOwned, string name)
        {
            m_mutex = new Mutex(initiallyOwned, name);
        }

        /// <summary>Blocks until the mutex is owned by this thread.</summary>
        public bool WaitOne()
        {
            return m_mutex.WaitOne();
        }

        /// <summary>Releases one ownership of the mutex.</summary>
        public void ReleaseMutex()
        {
            m_mutex.ReleaseMutex();
        }
    }
}
