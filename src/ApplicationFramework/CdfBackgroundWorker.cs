using System;
using OpenNETCF.ComponentModel;
using Agilent.Cdf.Api.ApplicationFramework;

namespace Agilent.Cdf.Api.ApplicationFramework
{
    /// <summary>
    /// Sets up a worker that supports progress, cancellation and incremental results. The Tag or
    /// Session given when the work is started decides where failures are reported.
    /// </summary>
    public class CdfBackgroundWorker<ArgumentType, ResultType> : BackgroundWorker
    {

        object m_tag = null;
        bool m_autoPublish = true;

        public CdfBackgroundWorker()
        {
            base.WorkerReportsProgress = true;
            base.WorkerSupportsCancellation = true;
            WorkerSupportsIncrementalResults = true;
            RunWorkerCompleted += new RunWorkerCompletedEventHandler(CdfBackgroundWorker_RunWorkerCompleted);
        }

        public bool AutoPublish
        {
            get { return m_autoPublish; }
            set { m_autoPublish = value; }
        }

        /// <summary>
        /// Only InstrumentException failures are published to the session. Other errors are
        /// rethrown from the completion handler. Nothing is reported when the tag is not a
        /// SessionId or when AutoPublish is off.
        /// </summary>
        void CdfBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_autoPublish)
            {
                SessionId session = Tag as SessionId;
                if ((session != null) && (e.Error != null))
                {
                    if (e.Error is InstrumentException)
                    {
                        session.Publish((InstrumentException) e.Error);
                    } else {
                        throw e.Error;
                    }
                }
            }
        }

        public object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public SessionId Session
        {
            get { return m_tag as SessionId; }
            // Shares storage with Tag; assigning either replaces the other.
            set { m_tag = value; }
        }

        /// <summary>
        /// Start running the background process. Note that this will disable the AutoPublish
        /// feature.
        /// </summary>
        /// <param name="argument">The parameter that will be passed on to the child thread</param>
        /// <param name="tag">A Tag object that will be accessible in the child thread</param>
        public void RunWorkerAsync(ArgumentType argument, object tag)
        {
            m_tag = tag;
            // With a general tag there is no session to publish to, so automatic publishing is
            // switched off until AutoPublish is set again.
            m_autoPublish = false;
            RunWorkerAsync(argument);
        }

        /// <summary>
        /// Start running the background process.
        /// </summary>
        /// <param name="argument">The parameter that will be passed on to the child thread</param>
        /// <param name="session">A Session Id object</param>
        public void RunWorkerAsync(ArgumentType argument, SessionId session)
        {
            m_tag = session;
            RunWorkerAsync(argument);
        }

        #region Incremental Results event

        /// <summary>
        /// Indicates whether the BackgroundStep supports reporting incremental results.
        /// </summary>
        private bool m_workerSupportsIncrementalResults = true;

        /// <summary>
        /// Indicates whether the BackgroundStep supports reporting incremental results.
        /// This property is kept because we don't want to break backward compabitility.
        /// In the long run, users should explicitely call ReportIncrementalResults
        /// when they want to report incremental results. 
        /// If this isn't done we should consider this step doesn't support it.
        /// </summary>
        public bool WorkerSupportsIncrementalResults
        {
            get { return m_workerSupportsIncrementalResults; }
            set { m_workerSupportsIncrementalResults= value; }
        }

        /// <summary>
        /// Event to fire when new partial results are available
        /// </summary>
        public event EventHandler<IncrementalResultsChangedEventArgs> IncrementalResultsChangedEvent
        {
            add { Events.AddHandler(incrementalResultsChangedKey, value); }
            remove { Events.RemoveHandler(incrementalResultsChangedKey, value); }
        }

        /// <summary>
        /// Fires the IncrementalResultsChangedEvent event. Developers may override this method 
        /// to change default behavior. 
        /// </summary>
        /// <param name="e">An IncrementalResultsChangedEventArs that contains the event data.</param>
        protected virtual void OnIncrementalResultsChanged(IncrementalResultsChangedEventArgs e)
        {
            // Handlers are kept in the component's Events list instead of a delegate field, keyed
            // by a static object shared by all instances.
            EventHandler<IncrementalResultsChangedEventArgs> handler = (EventHandler<IncrementalResultsChangedEventArgs>)Events[incrementalResultsChangedKey];
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// A static object used to look up the IncremetnalResultsChanged event.
        /// BackgroundWorker defines quite a number of events than we don't want to make
        /// available to children BackgroundStep's. We therefore handle the event subscriptions ourselves.
        /// </summary>
        static object incrementalResultsChangedKey = new object();

        /// <summary>
        /// Report incremental results to the parent thread.
        /// </summary>
        /// <param name="progressPercentage">The overall progress precentage of the step.</param>
        /// <param name="incrementalResults">The incremental results.</param>
        /// <param name="userState">A user state object passed on with the results.</param>
        private void ReportIncrementalResults(int progressPercentage, object incrementalResults, object userState)
        {

            // Throws rather than silently dropping results when incremental results were switched
            // off.
            if ( !this.WorkerSupportsIncrementalResults )
            {
                throw new InvalidOperationException("This WorkerStep does not report partial data updates");
            }

            // ReportProgress posts the results to the thread that started the work, where
            // OnProgressChanged hands them to the handlers.
            ReportProgress(progressPercentage,
                new IncrementalResultsChangedEventArgs(
                    progressPercentage, 
                    incrementalResults, 
                    userState
                    )
                );
        }

        /// <summary>
        /// Raises the incremental results posted by ReportIncrementalResults, and any other
        /// progress as before.
        /// </summary>
        protected override void OnProgressChanged(System.ComponentModel.ProgressChangedEventArgs e)
        {
            IncrementalResultsChangedEventArgs results = e.UserState as IncrementalResultsChangedEventArgs;
            if (results != null)
                OnIncrementalResultsChanged(results);
            else
                base.OnProgressChanged(e);
        }

        /// <summary>
        /// Report incremental results to the parent thread.
        /// </summary>
        /// <param name="progressPercentage">The overall progress precentage of the step.</param>
        /// <param name="incrementalResults">The incremental results</param>
        public void ReportIncrementalResults(int progressPercentage, object incrementalResults)
        {
            ReportIncrementalResults(progressPercentage, incrementalResults, null);
        }

        #endregion Incremental Results event
    }
}
