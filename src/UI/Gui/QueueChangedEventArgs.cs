using System;

namespace Agilent.Cdf.Api.UI.Gui
{
    /// <summary>
    /// Provides notification of what objects have changed in a status queue.
    /// </summary>
    public class QueueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Every field is set once in the constructor, so a handler cannot change what the other
        /// subscribers see.
        /// </summary>
        private readonly GuiErrorQueue c_queue;
        /// <summary>
        /// Null when the change is a clear; only ItemAdded and ItemDeleted carry an item.
        /// </summary>
        private readonly StatusQueueItem c_item;
        private readonly QueueChangedType c_change;

        /// <summary>
        /// Creates the event args needed to indicate that some type of change has 
        /// occurred in the <paramref name="queue"/>.
        /// </summary>
        /// <param name="queue">The queue in which the change occurred.</param>
        /// <param name="queueItem">The item of the queue that is referenced by the 
        /// <paramref name="queueChangedType"/>.</param>
        /// <param name="queueChangedType">The type of change that occurred in the 
        /// queue.</param>
        public QueueChangedEventArgs(GuiErrorQueue queue, StatusQueueItem queueItem, QueueChangedType queueChangedType)
        {
            c_queue = queue;
            c_item = queueItem;
            c_change = queueChangedType;
        }

        /// <summary>
        /// The queue that raised the event.
        /// </summary>
        /// <remarks>
        /// Use <see cref="QueueItem"/> to obtain the object that was either 
        /// inserted/deleted as indicated by <see cref="QueueChangedType"/> when 
        /// <see cref="QueueChangedType"/> is either 
        /// <see cref="QueueChangedType.ItemAdded"/> or 
        /// <see cref="QueueChangedType.ItemDeleted"/>.
        /// </remarks>
        public GuiErrorQueue GuiQueue
        {
            // This is the queue that raised the event, while the sender argument gives the same
            // instance.
            get { return c_queue; }
        }


        /// <summary>
        /// The item that was either inserted/deleted as indicated by 
        /// <see cref="QueueChangedType"/> when <see cref="QueueChangedType"/> 
        /// is either <see cref="QueueChangedType.ItemAdded"/> or 
        /// <see cref="QueueChangedType.ItemDeleted"/>.
        /// </summary>
        public StatusQueueItem QueueItem
        {
            get
            {
                // Check QueueChangedType before using this, because it is null for Cleared.
                return c_item;
            }
        }

        /// <summary>
        /// The type of change that occurred in the queue.
        /// </summary>
        /// <remarks>
        /// Use <see cref="QueueItem"/> when 
        /// <see cref="QueueChangedType"/> is either 
        /// <see cref="QueueChangedType.ItemAdded"/> or 
        /// <see cref="QueueChangedType.ItemDeleted"/>.
        /// </remarks>
        public QueueChangedType QueueChangedType
        {
            get { return c_change; }
        }
    }
}
