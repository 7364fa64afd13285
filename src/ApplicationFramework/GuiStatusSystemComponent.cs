using System;
using System.ComponentModel;
using System.Windows.Forms;
using Agilent.Cdf.Api.UI.Gui;

namespace Agilent.Cdf.Api.ApplicationFramework
{
    /// <summary>
    /// Gui Status System Lean componet
    /// </summary>
    public class GuiStatusSystemComponent : Component
    {
        private StatusBar m_statusBar;
        private IContainer components;
        internal Timer m_timer2;
        internal Timer m_timer;

        private GuiStatusSystem m_guiStatusSystem;
        private GuiSessionId m_guiSessionId;
        private GuiErrorQueue guiErrorQueue;

        private Control m_parentControl;

        private bool m_displayGlobalMessages;

        /// <summary>
        /// Gets/Sets the status bar associated with this component
        /// </summary>
        public StatusBar StatusBar
        {
            get
            {
                return m_statusBar;
            }
            set
            {
                this.m_statusBar = value;
            }
        }

        /// <summary>
        /// Initializes the GUI
        /// </summary>
        private void InitializeGui()
        {
            m_timer.Enabled = true;
            m_timer2.Enabled = true;
            // IKITC-3474 no more calling ClearQueue here because it removes global
            // messages from the _statusStrip.
        }

        /// <summary>
        /// Called if the queue changes.  Updates statusStrip on failure if changes
        /// are made from a thread s/o the one controlling the UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void guiErrorQueue_QueueChanged(object sender, QueueChangedEventArgs e)
        {
            if (this.m_parentControl != null)
            {
                if (m_parentControl.InvokeRequired)   // Need to use Invoke b/c we're updating the GUI from another thread.
                {
                    m_parentControl.Invoke(new EventHandler<QueueChangedEventArgs>(guiErrorQueue_QueueChanged), new object[] { sender, e });
                    return;
                }

                if (e.QueueChangedType == QueueChangedType.ItemAdded)
                {
                    if (m_statusBar != null)
                        m_statusBar.Text = e.QueueItem.ToString();
                    return;
                }
            }
        }

        /// <summary>
        /// Cleans up any resources being used.
        ///
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeStatusSystem();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the default values of this control.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_timer2 = new System.Windows.Forms.Timer();
            this.m_timer = new System.Windows.Forms.Timer();
            //
            // m_timer2
            //
            this.m_timer2.Interval = 10000;
            //
            // m_timer
            //
            this.m_timer.Interval = 5000;
        }

        /// <summary>
        /// Constructor of GuiStatusSystemComponent
        /// </summary>
        public GuiStatusSystemComponent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor of GuiStatusSystemComponent
        /// </summary>
        public GuiStatusSystemComponent(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            //
            // Required for Windows.Forms Component Designer support
            //
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Returns the StatusSystem
        /// </summary>
        public GuiStatusSystem GuiStatusSystem
        {
            get
            {
                return this.m_guiStatusSystem;
            }
        }

        /// <summary>
        /// Returns the GuiSessionId
        /// </summary>
        public GuiSessionId GuiSessionId
        {
            get
            {
                return this.m_guiSessionId;
            }
        }

        /// <summary>
        /// Returns the GuiErrorQueue
        /// </summary>
        public GuiErrorQueue GuiErrorQueue
        {
            get
            {
                return guiErrorQueue;
            }
        }

        /// <summary>
        /// Gets/Sets the ParentControl
        /// </summary>
        public Control ParentControl
        {
            get
            {
                return this.m_parentControl;
            }
            set
            {
                this.m_parentControl = value;
            }
        }

        /// <summary>
        /// Initializes the StatusSystem
        /// </summary>
        /// <param name="statusSystemName"></param>
        public void InitializeStatusSystem(string statusSystemName, bool displayGlobalMessages)
        {
            this.m_displayGlobalMessages = displayGlobalMessages;
            this.m_guiStatusSystem = new GuiStatusSystem();
            this.m_guiSessionId = new GuiSessionId(statusSystemName, this.m_guiStatusSystem);
            m_guiStatusSystem.AddSessionId(this.m_guiSessionId);
            this.guiErrorQueue = new GuiErrorQueue();
            this.m_guiStatusSystem.AddGuiErrorQueue(guiErrorQueue);
            this.guiErrorQueue.QueueChanged += new EventHandler<QueueChangedEventArgs>(guiErrorQueue_QueueChanged);

            InitializeGui();
        }

        /// <summary>
        /// Disposes the StatusSystem
        /// </summary>
        private void DisposeStatusSystem()
        {
            // Clean up the status system
            if (m_guiStatusSystem != null)
            {
                m_guiStatusSystem.RemoveSessionId(this.m_guiSessionId);
                m_guiStatusSystem.RemoveGuiErrorQueue(this.guiErrorQueue);
            }
            // Clean up the queues
            if (this.guiErrorQueue != null)
            {
                this.guiErrorQueue.QueueChanged -= guiErrorQueue_QueueChanged;
            }
            // Clean up the sessionIds
            if (this.m_guiSessionId != null)
            {
                m_guiSessionId.Dispose();
                this.m_guiSessionId = null;
            }
            this.m_guiStatusSystem = null;
            this.m_parentControl = null;
        }
    }
}
