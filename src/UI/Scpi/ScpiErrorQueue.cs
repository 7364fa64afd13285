/*
 * Keeps one bounded SCPI error queue per session; each queue is created by
 * CreateSessionSpecificObject and looked up by session under the inherited Lock mutex. Enqueue
 * first checks a list of disabled status numbers, then adds the item to one session or to every
 * known session, and calls Notify when a session's queue goes from empty to non-empty. Inside each
 * queue, ErrorQueue keeps the newest item apart from its base Queue, so SimpleScpiErrorQueue, once
 * full, can overwrite that last slot with an ErrorQueueOverflow item instead of growing. Reading
 * an empty queue gives a NoError item rather than an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

using Agilent.Cdf.Api.Portability;
using Agilent.Cdf.Api.UI.Gui;

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// Definition of scpi error queue for easier retrieval.
    /// </summary>
    public class ScpiErrorQueue : StatusDataStructure      // : Queue
    {
        #region Fields
        // events that are kept out of the queue, with their SESR action flag
        private Dictionary<Enum, bool> m_disabledList;

        /// <summary>
        /// Capacity given to every per-session queue, including the slot that can become the
        /// overflow marker.
        /// </summary>
        private int m_maxSize;
        #endregion

        internal ScpiErrorQueue(int maxSize)
        {
            m_maxSize = maxSize;
            m_disabledList = new Dictionary<Enum, bool>();
        }

        internal override object CreateSessionSpecificObject()
        {
            // Each call makes a new, empty queue, so sessions never share error items.
            SimpleScpiErrorQueue obj = new SimpleScpiErrorQueue(m_maxSize);
            return obj;
        }

        private SimpleScpiErrorQueue LookupScpiErrorQueue(SessionId sessionId)
        {
            // The cast holds as long as every session object came from
            // CreateSessionSpecificObject.
            return (SimpleScpiErrorQueue)LookupSessionSpecificObject(sessionId);
        }

        #region public void Enqueue(object obj, SessionId sessionId)
        /// <summary>
        /// Obsolete; does nothing.
        /// </summary>
        /// <param name="obj">the object to push onto the queue</param>
        /// <param name="sessionId">the sessionId object</param>
        [Obsolete("Use SessionId.Publish() instead.  3/15/2007", true)]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Obsolete(true) dead code")]
        [SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "obj", Justification = "Obsolete(true) dead code")]
        [SuppressMessage("Microsoft.Performance", "CA1801:AvoidUnusedParameters", MessageId = "sessionId", Justification = "Obsolete(true) dead code")]
        public void Enqueue(object obj, SessionId sessionId)
        {
        }
        #endregion

        #region internal bool Enqueue(StatusQueueItem item, SessionId sessionId)
        internal bool Enqueue(StatusQueueItem item, SessionId sessionId)
        {
            bool shouldPerformSesrAction;
            // Disabled numbers are kept out of the queues but still report their stored SESR flag,
            // and this method returns that flag. Enabled numbers always return true.
            bool shouldEnqueue = IsEventEnabled(item.StatusNumber, out shouldPerformSesrAction);
            
            // If the session is not specified, the item is enqueued once per session.
            if (null == sessionId)
            {
                // In this broadcast path the item's SessionId is not set and ItemEnqueued is not
                // raised.
                if (shouldEnqueue)
                {
                    // The mutex is held for the whole loop over SessionSpecificData. EnqueueHelper
                    // takes it again, which a Mutex allows for the thread that already owns it.
                    Lock.WaitOne();
                    try
                    {
                        foreach (SessionId localSessionId in SessionSpecificData.Keys)
                        {
                            EnqueueHelper(item, localSessionId);
                        }
                    }
                    finally
                    {
                        Lock.ReleaseMutex();
                    }
                }
            }
            else
            {
                if (shouldEnqueue)
                {
                    EnqueueHelper(item, sessionId);
                }

                // The item is given its session, and ItemEnqueued is raised even when
                // shouldEnqueue was false, so attached listeners also see disabled events.
                item.SessionId = sessionId;

                QueueChangedEventArgs eventArgs = new QueueChangedEventArgs(null, item,
                    QueueChangedType.ItemAdded);
                    OnEnqueue(this, eventArgs);
            }
            return shouldPerformSesrAction;
        }

        private void EnqueueHelper(StatusQueueItem scpiError, SessionId sessionId)
        {
            Lock.WaitOne();
            try
            {
                SimpleScpiErrorQueue queue = LookupScpiErrorQueue(sessionId);
                // Count is read before the item is added, so Notify fires only when the queue goes
                // from empty to one item, not on every addition.
                bool needNotification = queue.Count == 0;
                queue.Enqueue(scpiError);
                if (needNotification)
                {
                    Notify(sessionId, false);
                }
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        }
        #endregion
        #region private void OnEnqueue(object sender, QueueChangedEventArgs e)
        private void OnEnqueue(object sender, QueueChangedEventArgs eventArgs)
        {
            if (ItemEnqueued != null)
            {
                ItemEnqueued(sender, eventArgs);
            }
        } 
        #endregion

        #region private event EventHandler<QueueChangedEventArgs> ItemEnqueued
        private event EventHandler<QueueChangedEventArgs> ItemEnqueued;
        #endregion

        #region public void AttachGuiErrorQueue(GuiErrorQueue guiErrorQueue)
        public void AttachGuiErrorQueue(GuiErrorQueue guiErrorQueue)
        {
            // Each call adds another subscription and none is removed, so attaching the same GUI
            // queue twice delivers every item to it twice.
            ItemEnqueued += new EventHandler<QueueChangedEventArgs>(guiErrorQueue.Enqueue);
        }
        #endregion

        #region internal StatusQueueItem Dequeue(SessionId sessionId)
        /// <summary>
        /// Removes and returns the object at the beginning of the queue.
        /// </summary>
        /// <returns>
        /// The object at the beginning of the queue. Returns a NoError item if it is 
        /// empty.
        /// </returns>
        internal StatusQueueItem Dequeue(SessionId sessionId)
        {
            Lock.WaitOne();
            try
            {
                SimpleScpiErrorQueue queue = LookupScpiErrorQueue(sessionId);
                // When the queue is empty, Count is 0 and SimpleScpiErrorQueue returns a NoError
                // item, so no Notify happens. Notify fires only when the last real item leaves.
                bool needNotification = queue.Count == 1;
                StatusQueueItem err = (StatusQueueItem)queue.Dequeue();
                if (needNotification)
                {
                    Notify(sessionId, false);
                }

                return err;
            }
            finally
            {
                Lock.ReleaseMutex();
            }
        } 
        #endregion

        #region internal int GetCount()
        internal int GetCount(SessionId sessionId)
        {
            // Runs without Lock; the count itself is read under the queue's own reader lock.
            SimpleScpiErrorQueue queue = LookupScpiErrorQueue(sessionId);
            return queue.Count;
        } 
        #endregion



        #region public event EventHandler<SessionIdEventArgs> Cleared
        /// <summary>
        /// Fires when the <see cref="ScpiErrorQueue"/> is Cleared.
        /// </summary>
        public event EventHandler<SessionIdEventArgs> Cleared;

        private void OnCleared(SessionIdEventArgs e)
        {
            if (Cleared != null)
            {
                Cleared(this, e);
            }
        }
        #endregion

        #region internal void Clear()
        /// <summary>
        /// Removes all objects from the queue.
        /// </summary>
        internal override void Clear(SessionId sessionId)
        {
            Lock.WaitOne();
            try
            {
                SimpleScpiErrorQueue queue = LookupScpiErrorQueue(sessionId);
                queue.Clear();
                // Notify is called even if the queue was already empty.
                Notify(sessionId, false);
            }
            finally
            {
                Lock.ReleaseMutex();
            }

            // Cleared is raised after the mutex is released, so its handlers run outside Lock.
            OnCleared(new SessionIdEventArgs(sessionId));
        }

        #endregion

        #region internal bool GetSummary(SessionId sessionId)
        internal override bool GetSummary(SessionId sessionId)
        {
            bool returnValue;
            Lock.WaitOne();
            try
            {
                SimpleScpiErrorQueue queue = LookupScpiErrorQueue(sessionId);
                // True when the session's queue holds at least one item, the overflow marker
                // included.
                returnValue = queue.GetSummary();
            }
            finally
            {
                Lock.ReleaseMutex();
            }

            return returnValue;
        } 
        #endregion


        #region public void DisableEvent(int eventNumber)
        /// <summary>
        /// Disable an event so it can't get into the scpi error queue.
        /// </summary>
        /// <param name="eventNumber">a scpi event number to be disabled.</param>
        [Obsolete("No longer needed.  Events are will not go into a queue by default, and are enabled to do so by calling StatusSystem.RegisterMessageCatalog.  If the intention is to cause a bit-action only, then you should also remove the corresponding RegisterError of the meaningless string.  If you were disabling a SCPI status number, use DisableScpiEvent() instead.  Obsoleted on 4/11/2007")]
        public void DisableEvent(int eventNumber)
        {
        }
        #endregion

        #region public void DisableScpiEvent(ScpiStatusNumber statusNumber)
        public void DisableScpiEvent(ScpiStatusNumber statusNumber)
        {
            // Disabled SCPI numbers keep their SESR action, so Enqueue still returns true for
            // them.
            DisableEvent(statusNumber, true);
        }
        #endregion

        #region [EditorBrowsable] public void SADisableEvent(Enum statusNumber)
        /// <summary>
        /// Menu-invisible method used for testing event state changes
        /// </summary>
        /// <param name="statusNumber">Explorator status number</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SADisableEvent(Enum statusNumber)
        {
            // Stores false, so Enqueue keeps this number out of the queue and also returns no SESR
            // action for it.
            DisableEvent(statusNumber, false);
        }
        #endregion

        private void DisableEvent(Enum statusNumber, bool shouldPerformSesrAction)
        {
            try
            {
                // Dictionary.Add throws ArgumentException on a duplicate key; that exception is
                // wrapped in one that names the number already disabled.
                m_disabledList.Add(statusNumber, shouldPerformSesrAction);
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException("Event number " + statusNumber.ToString() + " is already disabled.", e);
            }
        }

        private bool IsEventEnabled(Enum statusNumber, out bool shouldPerformSesrAction)
        {
            // When TryGetValue finds the number, it is disabled and its stored flag comes back
            // through the out parameter. When the number is absent, the out value defaults to
            // false and is set to true below.
            bool disabled = m_disabledList.TryGetValue(statusNumber, out shouldPerformSesrAction);

            if (!disabled)
            {
                shouldPerformSesrAction = true;
            }
            return !disabled;
        }

        #region class ErrorQueue Queue Inner Class
        /// <summary>
        /// Keeps the newest item in m_endOfQueue instead of in the base Queue, so the base holds
        /// Count − 1 items and the last slot can be replaced without touching the others.
        /// </summary>
        private abstract class ErrorQueue : Queue
        {
            /// <summary>
            /// Total item count, including the item held in m_endOfQueue; the overridden Count
            /// returns it.
            /// </summary>
            private int m_size;

            // keeps the overflow item at the end of the queue when overflow occurs
            private StatusQueueItem m_endOfQueue;


            #region Constructors
            protected ErrorQueue()
                : base()
            {
            }

            /// <summary>
            /// maxSize is also the base Queue's initial capacity. The parameterless constructor
            /// leaves MaxSize at -1, which Count never equals, so that queue has no limit.
            /// </summary>
            protected ErrorQueue(int maxSize)
                : base(maxSize)
            {
                m_maxSize = maxSize;
            }

            #endregion

            #region Methods

            protected StatusQueueItem EndOfQueue
            {
                get
                {
                    return m_endOfQueue;
                }
                set
                {
                    m_endOfQueue = value;
                }
            }

            private int m_maxSize = -1;
            public virtual int MaxSize
            {
                get
                {
                    return m_maxSize;
                }
                set
                {
                    m_maxSize = value;
                }
            }

            public override void Enqueue(object item)
            {
                StatusQueueItem newItem = item as StatusQueueItem;
                if (null == newItem)
                {
                    throw new ArgumentException("Must be of type ErrorInformation", "item");
                }
                // When the queue is full, the oldest item is dropped first. With MaxSize 3 holding
                // A, B, C (base [A, B], end C), enqueuing D removes A, pushes C into the base and
                // makes D the end, giving B, C, D.
                if (Count == MaxSize)
                {
                    Dequeue();
                }
                EnqueueHelper(newItem);
            }

            /// <summary>
            /// This method will keep an overflow item.
            /// </summary>
            /// <param name="queueItem"></param>
            private void EnqueueHelper(StatusQueueItem queueItem)
            {
                if (Count == MaxSize)
                {
                    m_endOfQueue = queueItem;
                    return;
                }

                if (0 == Count)
                {
                    m_endOfQueue = queueItem;
                    m_size++;
                    return;
                }

                // The previous newest item moves into the base Queue, and the new item takes its
                // place at the end.
                base.Enqueue(m_endOfQueue);
                m_endOfQueue = queueItem;
                m_size++;
            }

            public override int Count
            {
                get
                {
                    return m_size;
                }
            }

            public override object Dequeue()
            {
                if (0 == Count) // empty queue
                {
                    throw new InvalidOperationException("Queue is empty");
                }

                StatusQueueItem returnItem;

                // With one item the base Queue is empty, so the item comes from m_endOfQueue.
                if (1 == Count)
                {
                    returnItem = m_endOfQueue;
                    m_endOfQueue = null;
                    m_size--;
                }
                else
                {
                    returnItem = (StatusQueueItem)base.Dequeue();
                    m_size--;
                }

                return returnItem;
            }

            public override void CopyTo(Array array, int index)
            {
                if (array == null)
                {
                    throw new ArgumentNullException("array");
                }

                if (0 == Count)
                {
                    return;
                }
                if (Count + index > array.Length)
                {
                    throw new ArgumentException("The number of elements in this ErrorQueue is greater than the available space from the specified index to the end of the destination array.");
                }

                // base.CopyTo writes the Count − 1 base items starting at index; the held newest
                // item is placed after them.
                base.CopyTo(array, index);
                array.SetValue(EndOfQueue, index + Count - 1);
            }

            public override void Clear()
            {
                base.Clear();
                m_endOfQueue = null;
                m_size = 0;
            }
            #endregion
        }
        #endregion
        #region class SimpleScpiErrorQueue : ErrorQueue
        private class SimpleScpiErrorQueue : ErrorQueue
        {
            private System.Threading.ReaderWriterLock m_readerWriterLock;
            public SimpleScpiErrorQueue(int maxSize)
                : base(maxSize)
            {
                m_readerWriterLock = new System.Threading.ReaderWriterLock();
            }

            public override void Enqueue(object err)
            {
                // Objects that are not a StatusQueueItem, null included, are ignored rather than
                // rejected.
                if (err is StatusQueueItem)
                {
                    m_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                    try
                    {
                        if (base.Count == base.MaxSize)
                        {
                            // When full, the new item is dropped and the last slot becomes an
                            // ErrorQueueOverflow warning. With size 3 holding A, B, C, enqueuing D
                            // leaves A, B, overflow, and later items change nothing but that
                            // marker.
                            EndOfQueue = new StatusQueueItem(StatusSeverity.Warning, ScpiStatusNumber.ErrorQueueOverflow);
                        }
                        else
                        {
                            base.Enqueue(err);
                        }
                    }
                    finally
                    {
                        m_readerWriterLock.ReleaseWriterLock();
                    }
                }
            }

            /// <summary>
            /// Removes and returns the object at the beginning of the queue.
            /// </summary>
            /// <returns>The object at the beginning of the queue.</returns>
            public override object Dequeue()
            {
                m_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    // An empty queue returns a new NoError information item instead of the base
                    // class's InvalidOperationException.
                    if (0 == base.Count)
                    {
                        return new StatusQueueItem(StatusSeverity.Information, ScpiStatusNumber.NoError);
                    }
                    return (StatusQueueItem)base.Dequeue();
                }
                finally
                {
                    m_readerWriterLock.ReleaseWriterLock();
                }
            }

            /// <summary>
            /// Gets the number of elements actually contained in the queue.
            /// </summary>
            public override int Count
            {
                get
                {
                    // When Enqueue, Dequeue or Clear call this, the thread already holds the
                    // writer lock. ReaderWriterLock then counts this as a nested writer
                    // acquisition instead of blocking.
                    m_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                    int retValue = base.Count;
                    m_readerWriterLock.ReleaseReaderLock();
                    return retValue;
                }
            }

            public override void Clear()
            {
                m_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    base.Clear();
                }
                finally
                {
                    m_readerWriterLock.ReleaseWriterLock();
                }
            }

            public bool GetSummary()
            {
                m_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
                bool retValue = (0 != base.Count);
                m_readerWriterLock.ReleaseReaderLock();
                return retValue;
            }
        }
        #endregion
    }

}
