using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.Cdf.Api.UI.Gui
{
    /// <summary>
    /// The GuiErrorQueue is simply an IEnumerable collection of the 
    /// <see cref="StatusQueueItem"/> objects.  
    /// </summary>
    /// <remarks>
    /// <para>
    ///	SCPI requires the error queue: 
    /// </para>
    /// <blockquote> "Over-Flow condition or FIFO nature of QUEUE is completely 
    /// left up to instrument designers."
    /// </blockquote> 
    /// <para>-SCPI v1999 - 20.4.20</para>
    /// </remarks>
    public class GuiErrorQueue : IEnumerable<StatusQueueItem>
    {
        /// <summary>
        /// The 100 is only the starting capacity; nothing limits the size, and the queue grows as
        /// items are added.
        /// </summary>
        private Queue<StatusQueueItem> m_queue = new Queue<StatusQueueItem>(100);

        /// <summary>
        /// Creates and initializes a new instance of the GuiErrorQueue.
        /// </summary>
        public GuiErrorQueue()
        {
        }

        /// <summary>
        /// Creates and initializes a new instance of the GuiErrorQueue.
        /// </summary>
        /// <param name="maxSize">Obsolete</param>
        [Obsolete("A maximum size is no longer supported.  3/15/2007", true)]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", Justification = "Obsolete")]
        public GuiErrorQueue(int maxSize)
        {
        }

        /// <summary>
        /// The number of object in the queue.
        /// </summary>
        public int Count
        {
            get { return m_queue.Count; }
        }

        /// <summary>
        /// This method is obsolete
        /// </summary>
        /// <param name="item">No Longer Supported</param>
        [Obsolete("Directly putting items into the queue is not supported, use SessionId.Publish() instead.  3/15/2007", true)]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "item")]
        [SuppressMessage("Microsoft.Performance", "CA1822:ReviewUnusedParameters", Justification = "Obsolete")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void Enqueue(object item)
        {
            // Always throws; items enter only through the internal Enqueue overloads.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// TimeReceived is stamped with local time on entry, so it overwrites any time already set
        /// on the item; a null item fails here before it is queued.
        /// </summary>
        internal void Enqueue(StatusQueueItem item)
        {
            item.TimeReceived = System.DateTime.Now;
            m_queue.Enqueue(item);
            QueueChangedEventArgs e = new QueueChangedEventArgs (this, item, QueueChangedType.ItemAdded);
            // Listeners are told only after the item is queued, so Count already includes it when
            // they run.
            OnQueueChange(this, e);
        }

        /// <summary>
        /// Obtains and removes the next item on the queue.
        /// </summary>
        /// <returns>The next item in the queue.</returns>
        public StatusQueueItem Dequeue()
        {
            // An empty queue throws InvalidOperationException here, and then no event is raised.
            StatusQueueItem queueItem = m_queue.Dequeue();
            QueueChangedEventArgs e = new QueueChangedEventArgs(this, queueItem, QueueChangedType.ItemDeleted);
            OnQueueChange(this, e);
            return queueItem;
        }

        /// <summary>
        /// Returns the next item in the queue without removing the object, if 
        /// any exists.
        /// </summary>
        /// <returns>The next item in the queue.</returns>
        public StatusQueueItem Peek()
        {
            // An empty queue throws here rather than returning null; check Count first.
            return m_queue.Peek();
        }

        private void OnQueueChange(object sender, QueueChangedEventArgs eventArgs)
        {
            if (QueueChanged != null)
            {
                QueueChanged(sender, eventArgs);
            }
        }

        /// <summary>
        /// Fires whenever a change occurs in the queue.
        /// </summary>
        public event System.EventHandler<QueueChangedEventArgs> QueueChanged;

        /// <summary>
        /// This signature matches EventHandler of QueueChangedEventArgs, so it can be attached to
        /// another queue's QueueChanged to copy what it reports; only added items are queued.
        /// </summary>
        internal void Enqueue(object sender, QueueChangedEventArgs e)
        {
            if (e == null)
            {
                throw new System.ArgumentNullException("e");
            }
            if (e.QueueChangedType == QueueChangedType.ItemAdded)
            {
                Enqueue(e.QueueItem);
            }
        }

        /// <summary>
        /// Clears all items from the queue.
        /// </summary>
        public void Clear()
        {
            m_queue.Clear();
            // The Cleared event carries no item, so handlers must not read QueueItem for it.
            QueueChangedEventArgs e = new QueueChangedEventArgs(this, null, QueueChangedType.Cleared);
            OnQueueChange(this, e);
        }

        /// <summary>
        /// Gets an <see cref="IEnumerator"/> that can interate through the 
        /// status queue.
        /// </summary>
        /// <returns>An <see cref="IEnumerator"/></returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerating while items are added or removed makes the Queue enumerator throw on its
            // next move.
            return ((IEnumerable)m_queue).GetEnumerator();
        }

        #region IEnumerable<StatusQueueItem> Members

        IEnumerator<StatusQueueItem> IEnumerable<StatusQueueItem>.GetEnumerator()
        {
            return ((IEnumerable<StatusQueueItem>)m_queue).GetEnumerator();
        }

        #endregion
    }
}
