using System;
using System.Collections.ObjectModel;

namespace Agilent.Cdf.Api.UI.Gui
{
    /// <summary>
    /// Defines a collection of GuiErrorQueues.
    /// </summary>
    [Serializable]
    public class GuiErrorQueueCollection : Collection<GuiErrorQueue>
    {
        /// <summary>
        /// Initializes a new instance of the GuiErrorQueueCollection class.
        /// </summary>
        public GuiErrorQueueCollection()
            : base()
        {
        }
    }
}
