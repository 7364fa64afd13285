using System;
using System.Collections.Generic;
using System.Threading;

namespace Agilent.Cdf.Api.Physics.Server
{
    /// <summary>
    /// A queue between threads: Send adds an item, Receive waits for one. Pulse makes the next
    /// Receive, or the one waiting, return null instead.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    internal sealed class ProcessingQueue<T> : IDisposable where T : class
    {
        private Queue<T> m_items = new Queue<T>();
        private bool m_pulsed;
        private bool m_disposed;

        /// <summary>
        /// Adds an item and wakes a waiting receiver.
        /// </summary>
        public void Send(T item)
        {
            lock (m_items)
            {
                m_items.Enqueue(item);
                Monitor.PulseAll(m_items);
            }
        }

        /// <summary>
        /// Takes the oldest item, waiting while there is none; returns null after Pulse or
        /// Dispose.
        /// </summary>
        public T Receive()
        {
            lock (m_items)
            {
                while (m_items.Count == 0 && !m_pulsed && !m_disposed)
                {
                    Monitor.Wait(m_items);
                }
                if (m_pulsed || m_disposed)
                {
                    m_pulsed = false;
                    return null;
                }
                return m_items.Dequeue();
            }
        }

        /// <summary>
        /// Makes the waiting or the next Receive return null.
        /// </summary>
        public void Pulse()
        {
            lock (m_items)
            {
                m_pulsed = true;
                Monitor.PulseAll(m_items);
            }
        }

        /// <summary>
        /// Drops all queued items.
        /// </summary>
        public void Clear()
        {
            lock (m_items)
            {
                m_items.Clear();
            }
        }

        /// <summary>
        /// Drops all queued items and releases any waiting receiver.
        /// </summary>
        public void Dispose()
        {
            lock (m_items)
            {
                m_disposed = true;
                m_items.Clear();
                Monitor.PulseAll(m_items);
            }
        }
    }
}
