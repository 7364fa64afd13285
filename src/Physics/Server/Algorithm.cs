using System;
using System.Collections.Generic;
using System.Threading;

namespace Agilent.Cdf.Api.Physics.Server
{
    #region public abstract class Algorithm : IAlgorithm, IDisposable
    ///<summary>
    /// An abstract class that encapsulates one Physics algorithm.
    ///</summary>
    /// <remarks>This <see cref="Algorithm"/> class is the abstract base class for
    /// all algorithms that will access the Physics databases.  
    /// 
    /// This class implements <see cref="IDisposable"/>: authors of concrete implementations
    /// of this class may choose to override the virtual method <see cref="Dispose(bool)"/> to
    /// indicate whether the instance of this IDisposable class is available to be disposed
    /// at the times when the <i>Dispose(bool)</i> method is invoked.
    /// </remarks>
    public abstract class Algorithm : IAlgorithm, IDisposable
    {

        #region IAlgorithm Members

        /// <summary>
        /// The algorithm's main entry point.
        /// </summary>
        public abstract void Execute();

        ///<summary>
        ///  An optional method that allows the caller to determine the capability for the associated type
        ///  of algorithm.
        ///</summary>
        public virtual object QueryCapability()
        {
            return null;
        }

        /// <summary>
        /// Optional method that preexecutes the algorithm.
        /// </summary>
        /// <param name="requestSet">The <see cref="RequestSet"/> of items to be modelled</param>
        /// <remarks>
        /// This method copies settings to the Physics server.
        /// Concrete algorithms that override this method should call the base
        /// implementation <i>first</i> before proceeding with algorithm-specific
        /// pre-execution.
        /// </remarks>
        public virtual void Preexecute(RequestSet requestSet)
        {
            foreach (IDataRequest dataRequest in requestSet.DataRequestCollection)
            {
                CopySettings(dataRequest);
            }
        }

        /// <summary>
        /// Copies the settings of one data request.  The default implementation does nothing.
        /// </summary>
        /// <param name="dataRequest">the data request whose settings are copied</param>
        protected virtual void CopySettings(IDataRequest dataRequest)
        {
        }

        #endregion

        #region Abort / Suspend members

        /// <summary>
        /// Perform an abortion of this algorithm object.
        /// </summary>
        /// <remarks>
        /// This method should not be called directly by users; instead
        /// <see cref="Server.PhysicsServer.Abort(Ticket)"/> should be
        /// called.
        ///
        /// Call this function on the server side to abort the On-going 
        /// processing, currently flow specifically refers to the model computation. 
        /// Calling it if nothing is in processing does nothing harmful 
        /// ( but the Abort flag will be saved).
        /// </remarks>
        /// <param name="ticket">
        /// A <see cref="Ticket"/> id of the algorithm that is going to be 
        /// aborted.
        /// </param>
        private object m_abortLockObj = new object();
        /// <summary>
        /// Flags are keyed by ticket so that an abort for one request is not consumed by another. A
        /// flag for a ticket that never runs stays in the map. All access goes through
        /// m_abortLockObj; volatile adds nothing beyond that.
        /// </summary>
        private volatile Dictionary<Ticket, bool> m_abortFlags = new Dictionary<Ticket, bool>();
        public void Abort(Ticket ticket)
        {
            lock (m_abortLockObj)
            {
                m_abortFlags[ticket] = true;
            }
        }


        private volatile bool m_suspendFlag = false;
        private AutoResetEvent m_suspendAutoReset = new AutoResetEvent(false);
        ///<summary>
        /// Suspend the processing of the algorithm.
        ///</summary>
        /// <remarks>
        /// This method should not be called directly by users; instead, 
        /// use it for development purposes.
        /// </remarks>
        public void Suspend()
        {
            // Suspend only sets a flag; the running algorithm blocks the next time it calls
            // CheckAbortSuspend.
            m_suspendFlag = true;
        }

        ///<summary>
        /// Resume the processing of the algorithm after it has been suspended by 
        ///  the <see cref="Algorithm.Suspend"/> method.
        ///</summary>
        /// <remarks>
        /// This method should not be called directly by users; instead, 
        /// use it for development purposes.
        /// </remarks>
        public void Resume()
        {
            m_suspendFlag = false;
            // The flag is cleared before Set, so the woken thread does not wait again on the same
            // suspend request.
            m_suspendAutoReset.Set();
        }

        /// <summary>
        /// Check if outstanding abort or suspend flags have been set.
        /// </summary>
        /// <remarks>
        /// A concrete class's implementation of <see cref="Execute"/> should call this
        /// method plentifully throughout the operation so that clients
        /// can abort/suspend processing preemptively.
        ///
        /// Example uses include performing a check before/after expensive operations.
        /// </remarks>
        /// <returns><c>True</c> if an abort flag has been cleared and processing
        /// has been preempted via the <see cref="AbortAlgorithm"/> method.</returns>
        protected bool CheckAbortSuspend()
        {
            // An abort flag is removed when it is first seen, so only one check acts on it, and a
            // pending suspend is dropped so that a later check does not block after the abort.
            lock (m_abortLockObj)
            {
                if (m_abortFlags.ContainsKey(TicketOfReferredRequest))
                {
                    m_abortFlags.Remove(TicketOfReferredRequest);
                    m_suspendFlag = false;
                    AbortAlgorithm();
                    return true;
                }
            }
            if (m_suspendFlag)
            {
                // The event is reset before waiting so that an old Resume signal cannot let the
                // thread through right away. A Resume that lands between the flag test and the
                // Reset is lost, and the thread then waits for the next Resume.
                m_suspendAutoReset.Reset();
                m_suspendAutoReset.WaitOne();
            }
            return false;
        }


        /// <summary>
        /// Override this method if any cleanup is needed after an abort.
        /// </summary>
        protected virtual void AbortAlgorithm()
        {
            // Reports completion with the cancelled flag set and no result. Overrides that skip
            // the base call leave PhysicsServer without this notification.
            PhysicsWorkerCompletedEventArgs completedEventArgs = new PhysicsWorkerCompletedEventArgs(null, null, true, TicketOfReferredRequest);
            PhysicsServer.Instance.NotifyCompletion(completedEventArgs);
        }
        #endregion



        #region Ticket property
        // algorithm id
        private Ticket m_id;
        ///<summary>
        /// Gets or sets the <see cref="Ticket"/> of the <see cref="DataRequest"/>
        /// to which this algorithm refers.
        ///</summary>
        public Ticket TicketOfReferredRequest
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }
        #endregion

        #region Dispose members
        /// <summary>
        /// Disposes an <see cref="Algorithm"/>.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_suspendAutoReset != null)
                {
                    m_suspendAutoReset.Close();
                }
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Protected Constructor
        /// <summary>
        /// Hidden default constructor so that <see cref="Algorithm"/> will be abstact
        /// in its default state.
        /// </summary>
        protected Algorithm()
        {
        }
        #endregion
    }
    #endregion
}
