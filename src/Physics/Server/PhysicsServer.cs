using System;
using System.Diagnostics;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace Agilent.Cdf.Api.Physics.Server
{
    /// <summary>
    /// The Physics Server processes queued requests from the Application Server to 
    /// request acquisitions using the Physics Back End. It contains a worker thread 
    /// and a queue that stores requests
    /// </summary>
    public sealed class PhysicsServer : IDisposable
    {
        /// <summary>
        /// Ticket numbers issued by IssueTicket start after this value, so the first issued ticket
        /// is 100001; it is shared by every instance because it is static.
        /// </summary>
        private static int s_ticket = 100000;
        /// <summary>
        /// Guards selecting the algorithm of a request taken off the queue, so Abort, Suspend and
        /// Resume never interleave with that step.
        /// </summary>
        private static object m_queueLock = new object();
        /// <summary>
        /// Guards both algorithm dictionaries; an entry is moved between them only while this is
        /// held.
        /// </summary>
        private static object m_algorithmListLock = new object();
        private ProcessingQueue<RequestSet> m_requestQueue;
        private AutoResetEvent m_suspendAutoReset = new AutoResetEvent(false);
        private Thread m_workerThread;
        /// <summary>
        /// Requests whose name is a key here can run; a name is kept in at most one of this and
        /// m_disabledAlgorithms by Reserve and Unreserve.
        /// </summary>
        private Dictionary<RequestName, IAlgorithm> m_registeredAlgorithms = new Dictionary<RequestName, IAlgorithm>();
        /// <summary>
        /// Reserved algorithms are kept here so Unreserve can restore the same instance and the
        /// worker can report "reserved" rather than "not registered".
        /// </summary>
        private Dictionary<RequestName, IAlgorithm> m_disabledAlgorithms = new Dictionary<RequestName, IAlgorithm>();
        private PhysicsServer.State m_state;
        private volatile bool m_suspended;
        /// <summary>
        /// Read by the worker thread and by Suspend, Resume and Stop on other threads, hence
        /// volatile; it stays null until the first registered request is dequeued.
        /// </summary>
        private volatile IAlgorithm m_activeAlgorithm;

        //A hash table to contain some containers according to ticket number 
        private Hashtable m_ticketKeyedContainerList;
        private readonly object m_lockForQueue = new object();

        //Singleton instance of the physics server
        private static PhysicsServer m_physicsServer;
        /// <summary>
        /// Single event for all clients; capability changes are not tied to a ticket.
        /// </summary>
        private event EventHandler<PhysicsWorkerCompletedEventArgs> m_capabilityChangedEvent;

        /// <summary>
        /// Handlers keyed by the ticket's RequestId, so a client only hears about its own request.
        /// Clients change the tables while the event thread reads them, hence concurrent ones.
        /// </summary>
        private ConcurrentDictionary<int, EventHandler<PhysicsWorkerCompletedEventArgs>> m_completeEventTable
                                            = new ConcurrentDictionary<int, EventHandler<PhysicsWorkerCompletedEventArgs>>();
        private ConcurrentDictionary<int, EventHandler<PhysicsIncrementalResultsChangedEventArgs>> m_progressChangedEventTable
                                            = new ConcurrentDictionary<int, EventHandler<PhysicsIncrementalResultsChangedEventArgs>>();
        private ConcurrentDictionary<int, EventHandler<PhysicsWorkerCompletedEventArgs>> m_triggerStateChangedEventTable
                                            = new ConcurrentDictionary<int, EventHandler<PhysicsWorkerCompletedEventArgs>>();

        /// <summary>
        /// Both background threads start as soon as the singleton is created, before any algorithm
        /// is registered.
        /// </summary>
        private PhysicsServer()
        {
            m_ticketKeyedContainerList = new Hashtable();
            InitializeWorkerThread();
            InitializeResultEventThread();
        }

        private void InitializeWorkerThread()
        {
            m_requestQueue = new ProcessingQueue<RequestSet>();
            m_state = State.Running;
            m_workerThread = new Thread(ProcessThread);
            m_workerThread.IsBackground = true;
            m_workerThread.Name = "CdfPhysicsServerWorker";
            m_workerThread.Start();
        }

        /// <summary>
        /// Pulse wakes a worker blocked in Receive so it can reach the suspend check instead of
        /// waiting for the next request.
        /// </summary>
        private void SuspendProcessingQueue()
        {
            m_suspended = true;
            m_requestQueue.Pulse();
        }

        private void RestartQueueProcessing()
        {
            m_suspended = false;
            m_suspendAutoReset.Set();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ProcessThread()
        {
            try
            {
                // UnhandledExceptionOccurred keeps the loop alive so later requests still get an
                // error reply instead of silence; only Shuttingdown ends it.
                while (m_state == State.Running || m_state == State.UnhandledExceptionOccurred)
                {
                    bool executable = false;
                    
                    // The flag is checked once per pass, so a request already dequeued still runs
                    // before the thread blocks here.
                    if (m_suspended)
                    {
                        m_suspendAutoReset.WaitOne();
                    }
                    
                    // Receive waits outside m_queueLock, so Abort, Suspend and Resume are not
                    // blocked while the queue is empty. It can return null, for example after
                    // Pulse, and the loop then simply goes round again.
                    RequestSet reqSet = m_requestQueue.Receive();

                    lock (m_queueLock)
                    {
                        if (reqSet != null)
                        {
                            // Reserve and Unreserve move algorithms between the lists under this lock.
                            lock (m_algorithmListLock)
                            {
                                executable = SetupActiveAlgorithm(reqSet.ActionRequest);
                            }
                        }
                    }

                    if (executable)
                    {
                        // After an algorithm has failed once, every later request is answered with
                        // an error and none is executed.
                        if (m_state == State.UnhandledExceptionOccurred)
                        {
                            ReturnInvalidStateError(reqSet.ActionRequest.Id);
                        }
                        else
                        {
                            ExecuteAlgorithm(reqSet);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        private static void ReturnInvalidStateError(Ticket ticket)
        {
            InvalidOperationException ex 
                = new InvalidOperationException("Physics system is in an invalid state because an unhandled exception occurred before. Restart the system.");
            PhysicsWorkerCompletedEventArgs eventArgs = new PhysicsWorkerCompletedEventArgs(null, ex, false, ticket);
            PhysicsServer.Instance.NotifyCompletion(eventArgs);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ExecuteAlgorithm(RequestSet requestSet)
        {
            try
            {
                // A repeat skips Preexecute so the algorithm runs again on the data prepared for
                // the previous request; the flag is cleared so only one run is treated as a
                // repeat.
                if (requestSet.ActionRequest.RepeatingRequest)
                {
                    requestSet.ActionRequest.RepeatingRequest = false;
                }
                else
                {
                    m_activeAlgorithm.Preexecute(requestSet);
                }

                m_activeAlgorithm.Execute();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                PhysicsWorkerCompletedEventArgs eventArgs =
                    new PhysicsWorkerCompletedEventArgs(null, ex,false, requestSet.ActionRequest.Id);
                PhysicsServer.Instance.NotifyCompletion(eventArgs);

                m_state = State.UnhandledExceptionOccurred;

                PhysicsServer.Instance.NotifyCapabilityChange(null, ex);
            }
        }

        /// <summary>
        /// Returns true only for a registered name; otherwise the requester gets a completion event
        /// carrying the error and nothing runs.
        /// </summary>
        private bool SetupActiveAlgorithm(IActionRequest action)
        {
            if (m_registeredAlgorithms.ContainsKey(action.Name))
            {
                // Switching to another algorithm cancels a repeat, because the newly selected
                // algorithm has no earlier Preexecute to reuse.
                if (m_activeAlgorithm != m_registeredAlgorithms[action.Name])
                {
                    m_activeAlgorithm = m_registeredAlgorithms[action.Name];
                    action.RepeatingRequest = false;
                }

                m_activeAlgorithm.TicketOfReferredRequest = action.Id;
                return true;
            }

            InvalidOperationException a;

            if (m_disabledAlgorithms.ContainsKey(action.Name))
            {
                a = new InvalidOperationException("The request is reserved.");
            }
            else
            {
                a = new InvalidOperationException("The request is not registered");
            }

            PhysicsWorkerCompletedEventArgs eventArgs = new PhysicsWorkerCompletedEventArgs(null, a, false, action.Id);
            NotifyCompletion(eventArgs);

            return false;
        }

        private void Stop()
        {
            // The state changes first so the worker loop exits instead of picking up another
            // request.
            m_state = State.Shuttingdown;
            
            m_requestQueue.Clear();
            ClearAlgorithms();

            // The active algorithm is aborted before the worker thread so a running Execute is
            // told to stop before its thread is aborted.
            if (m_activeAlgorithm != null)
            {
                m_activeAlgorithm.Abort(m_activeAlgorithm.TicketOfReferredRequest);
            }
            if (m_workerThread != null)
            {
                m_workerThread.Abort();
                m_workerThread.Join();
            }
            if (m_eventThread != null)
            {
                m_eventThread.Abort();
                m_eventThread.Join();
            }
        }

        /// <summary>
        /// Gets an instance of the Physics Server
        /// </summary>
        public static PhysicsServer Instance
        {
            // Lazy creation with no lock; two threads calling this at once on first use may each
            // create a server.
            get
            {
                if (m_physicsServer == null)
                {
                    m_physicsServer = new PhysicsServer();
                }
                return m_physicsServer;
            }
        }

        /// <summary>
        /// Initialization process
        /// </summary>
        /// <param name="algorithms">Hash table with the request name and
        /// the request value (request name：request value)</param>
        public void AddAlgorithms(Hashtable algorithms)
        {
            lock (m_algorithmListLock)
            {
                if (algorithms == null)
                {
                    throw new ArgumentNullException("algorithms");
                }

                foreach (DictionaryEntry de in algorithms)
                {
                    // Dictionary.Add throws on a name already registered, so calling this twice
                    // with the same key fails partway through.
                    m_registeredAlgorithms.Add((RequestName)de.Key, (IAlgorithm)de.Value);
                }

                // The capability request is always available, even when the caller does not supply
                // it.
                if (!m_registeredAlgorithms.ContainsKey(RequestName.RequestCapabilityAction))
                {
                    m_registeredAlgorithms[RequestName.RequestCapabilityAction] = new RequestCapabilityAlgorithm();
                }
            }
        }

        /// <summary>
        /// Initialization process
        /// </summary>
        /// <param name="algorithms">Hash table with the request name and
        /// the request value (request name：request value)</param>
        [Obsolete("Please do not use the Initialize method anymore because of possible name confusion. Use AddAlgorithms(Hashtable algorithms) instead in the same way")]
        public void Initialize(Hashtable algorithms)
        {
            AddAlgorithms(algorithms);
        }

        /// <summary>
        /// Remove all the algorithms which have been added in the physics server.
        /// </summary>
        public void ClearAlgorithms()
        {
            lock (m_algorithmListLock)
            {
                m_registeredAlgorithms.Clear();
            }
        }
            

        /// <summary>
        /// Issue a ticket to a container, the ticket is unique in the PhysicsServer
        /// and save the container into the container list
        /// </summary>
        /// <param name="request">Object to be issued a ticket</param>
        /// <returns>Return a ticket</returns>
        public Ticket SubmitNewRequest(IDataRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // A request that already carries a nonzero RequestId keeps it; only zero gets a fresh
            // number.
            int ticket = IssueTicket(request);
            Ticket newTicket = new Ticket(ticket, request.Id.SubmissionId);

            //Guarantee the ActionRequest's ticketID is same as the DataRequest's ticketID 
            request.Id = newTicket;
            SaveInContainerList(ticket, request);
            return request.Id;
        }

        /// <summary>
        /// Modify the container of the container list with a given ticket
        /// </summary>
        /// <param name="ticket">The original ticket of a container</param>
        /// <param name="request">Object contains the latest data</param>
        public void ModifyExistingRequest(Ticket ticket, IDataRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            SaveInContainerList(ticket.RequestId, request);
        }

        /// <summary>
        /// Submit a new ActionRequest, The PhysicsServer will assign a unique ticket number to 
        /// container and add it into the container list.
        /// </summary>
        /// <param name="actionRequest">The ActionRequest which need the PhysicsServer to assign a 
        /// ticket number to it</param>
        /// <returns>The Ticket number</returns>
        public Ticket SubmitNewActionRequestAsync(IActionRequest actionRequest)
        {
            if (actionRequest == null)
            {
                throw new ArgumentNullException("actionRequest");
            }

            Ticket newTicket = SubmitNewRequest(actionRequest);

            ExecuteActionRequest(actionRequest);

            return newTicket;
        }

        /// <summary>
        /// Modify an ActionRequest which is in the physics server, 
        /// will also cause execution of the ActionRequest
        /// </summary>
        /// <param name="ticket">A ticket number which is issued to an ActionRequest</param>
        /// <param name="actionRequest">The ActionRequest which need to modify</param>
        public void ModifyExistingActionRequestAsync(Ticket ticket, IActionRequest actionRequest)
        {
            if (actionRequest == null)
            {
                throw new ArgumentNullException("actionRequest");
            }

            // A modified request must go through Preexecute again, so it can never be treated as a
            // repeat.
            actionRequest.RepeatingRequest = false;

            ModifyExistingRequest(ticket, actionRequest);

            ExecuteActionRequest(actionRequest);
        }

        /// <summary>
        /// Repeat the request with the exact same instance data with the previous one which
        /// has been queued before. 
        /// </summary>
        /// <param name="ticket">A ticket number which is issued to an ActionRequest</param>
        public void RepeatExistingActionRequestAsync(Ticket ticket)
        {
            // The stored clone is queued again; a ticket never submitted gives null here and fails
            // on the next line.
            IActionRequest actionRequest = (IActionRequest)m_ticketKeyedContainerList[ticket.RequestId];

            // The caller's ticket is put back on the clone so completion events carry the same
            // ticket the client registered handlers for.
            actionRequest.Id = ticket;
            actionRequest.RepeatingRequest = true;

            ExecuteActionRequest(actionRequest);
        }

        /// <summary>
        /// Queries which capability is supported and which property is supported.
        /// </summary>
        /// <param name="actionRequest">Client-side specified request information. </param>
        /// <returns>The capability of desired request.</returns>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public object QueryCapability(IActionRequest actionRequest)
        {
            if (actionRequest == null)
            {
                throw new ArgumentNullException("actionRequest");
            }

            // Throws KeyNotFoundException for a name that is not registered or is reserved.
            return m_registeredAlgorithms[actionRequest.Name].QueryCapability();
        }

        /// <summary>
        /// Abort the particular action request.
        /// </summary>
        /// <param name="name">The action which needs to be aborted.</param>
        /// <param name="ticket">The Ticket of the queued action.</param>
        public void Abort(RequestName name, Ticket ticket)
        {
            lock (m_queueLock)
            {
                m_registeredAlgorithms[name].Abort(ticket);
            }
        }

        /// <summary>
        /// Suspends processing of the queue if a task is already in progress. 
        /// The active task may complete before the queue is actually suspended.
        /// </summary>
        public void Suspend()
        {
            lock (m_queueLock)
            {
                SuspendProcessingQueue();
                // The queue is flagged first so no new request starts, then the running algorithm
                // is asked to pause.
                if (m_activeAlgorithm != null)
                {
                    m_activeAlgorithm.Suspend();
                }
            }
        }

        /// <summary>
        /// Resumes processing of the queue, and sets the IsSuspended value to false.
        /// </summary>
        public void Resume()
        {
            lock (m_queueLock)
            {
                RestartQueueProcessing();
                if (m_activeAlgorithm != null)
                {
                    m_activeAlgorithm.Resume();
                }
            }
        }

        /// <summary>
        /// Reserves the particular request such that the specified request can be selected. 
        /// The capability of the request is also be considered unavailable in the future queries. 
        /// </summary>
        /// <param name="name">The request which needs to be reserved.</param>
        public void Reserve(RequestName name)
        {
            lock (m_algorithmListLock)
            {
                if (m_registeredAlgorithms.ContainsKey(name))
                {
                    // Add throws if the name is already reserved; in normal use that cannot
                    // happen, because the name is also removed from the registered list.
                    m_disabledAlgorithms.Add(name, m_registeredAlgorithms[name]);
                    m_registeredAlgorithms.Remove(name);
                    NotifyCapabilityChange();
                }
            }
        }

        /// <summary>
        /// Unreserves the particular request such that the specified request can be selected. 
        /// The capability of the request is also be considered available in the future queries. 
        /// </summary>
        /// <param name="name">The request which needs to be unreserved.</param>
        public void Unreserve(RequestName name)
        {
            lock (m_algorithmListLock)
            {
                if (m_disabledAlgorithms.ContainsKey(name))
                {
                    m_registeredAlgorithms.Add(name, m_disabledAlgorithms[name]);
                    m_disabledAlgorithms.Remove(name);
                    NotifyCapabilityChange();
                }
            }
        }

        /// <summary>
        /// Get the container from the container list with a given ticket
        /// </summary>
        /// <param name="ticket">A ticket value</param>
        /// <returns>Object related with the ticket</returns>
        public IDataRequest GetContainer(int ticket)
        {
            return (IDataRequest)m_ticketKeyedContainerList[ticket];
        }

        /// <summary>
        /// Dispose the PhysicsServer
        /// </summary>
        public void Dispose()
        {
            // Threads are stopped before the queues and event are closed, so neither thread is
            // left blocked on a disposed object.
            Stop();
            m_requestQueue.Dispose();
            m_suspendAutoReset.Close();
            m_eventQueue.Dispose();

            // Clears the singleton so the next Instance access builds a new server with new
            // threads.
            m_physicsServer = null;
        }

        /// <summary>
        /// Read and set the the call back event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void AddCompleteEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            // Handlers for one ticket are combined into one multicast delegate, so several clients
            // can watch the same request.
            if (m_completeEventTable.ContainsKey((int)action.Id.RequestId))
            {
                m_completeEventTable[action.Id.RequestId] += handler;
            }
            else
            {
                m_completeEventTable[action.Id.RequestId] = handler;
            }
        }

        /// <summary>
        /// Receive the incremental update
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void AddProgressChangedEvent(IActionRequest action, EventHandler<PhysicsIncrementalResultsChangedEventArgs> handler)
        {
            if (m_progressChangedEventTable.ContainsKey((int)action.Id.RequestId))
            {
                m_progressChangedEventTable[action.Id.RequestId] += handler;
            }
            else
            {
                m_progressChangedEventTable[action.Id.RequestId] = handler;
            }
        }

        /// <summary>
        /// Capability changed event
        /// </summary>
        public void AddCapabilityChangedEvent(EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            // Removing first keeps the same handler from being added twice and then called twice
            // per change.
            m_capabilityChangedEvent -= handler;
            m_capabilityChangedEvent += handler;
        }

        /// <summary>
        /// Trigger state changed event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void AddTriggerStateChangedEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            if (m_triggerStateChangedEventTable.ContainsKey((int)action.Id.RequestId))
            {
                m_triggerStateChangedEventTable[action.Id.RequestId] += handler;
            }
            else
            {
                m_triggerStateChangedEventTable[action.Id.RequestId] = handler;
            }
        }

        /// <summary>
        /// Remove complete  event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void RemoveCompleteEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            if (m_completeEventTable != null)
            {
                // Throws KeyNotFoundException when no handler was ever added for this ticket.
                m_completeEventTable[action.Id.RequestId] -= handler;
            }
        }

        /// <summary>
        /// Remove progress changed event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void RemoveProgressChangedEvent(IActionRequest action, EventHandler<PhysicsIncrementalResultsChangedEventArgs> handler)
        {
            if (m_progressChangedEventTable != null)
            {
                m_progressChangedEventTable[action.Id.RequestId] -= handler;
            }
        }

        /// <summary>
        /// Remove capability changed event
        /// </summary>
        public void RemoveCapabilityChangedEvent(EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            m_capabilityChangedEvent -= handler;
        }

        /// <summary>
        /// Remove trigger state changed event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void RemoveTriggerStateChangedEvent(IActionRequest action, EventHandler<PhysicsWorkerCompletedEventArgs> handler)
        {
            if (m_triggerStateChangedEventTable != null)
            {
                m_triggerStateChangedEventTable[action.Id.RequestId] -= handler;
            }
        }

        /// <summary>
        /// Fire completion event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void NotifyCompletion(PhysicsWorkerCompletedEventArgs e)
        {
            // Events are queued and raised on the event thread, so handlers never run on the
            // caller's thread or the worker thread.
            EventItem eventItem = new EventItem(EventID.Completion, e);
            m_eventQueue.Send(eventItem);
        }

        /// <summary>
        /// Fire progress change event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void NotifyProgressChange(PhysicsIncrementalResultsChangedEventArgs e)
        {
            EventItem eventItem = new EventItem(EventID.ProgressChanged, e);
            m_eventQueue.Send(eventItem);
        }

        /// <summary>
        /// Fire capability  change event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void NotifyCapabilityChanged(PhysicsWorkerCompletedEventArgs e)
        {
            EventItem eventItem = new EventItem(EventID.CapabilityChanged, e);
            m_eventQueue.Send(eventItem);
        }

        /// <summary>
        /// Fire capability ready event
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
        public void NotifyCapabilityReady(PhysicsWorkerCompletedEventArgs e)
        {
            EventItem eventItem = new EventItem(EventID.CapabilityReady, e);
            m_eventQueue.Send(eventItem);
        }

        /// <summary>
        /// Get all the request capability list which has been added in the
        /// physics server perviously.
        /// </summary>
        /// <returns>Return Capability List of Request</returns>
        internal Collection<RequestName> GetRequestCapabilityList()
        {
            Collection<RequestName> list = new Collection<RequestName>();
            // Reads the registered list without m_algorithmListLock; the Reserve and Unreserve
            // callers already hold it.
            foreach (RequestName rn in m_registeredAlgorithms.Keys)
            {
                list.Add(rn);
            }
            return list;
        }

        private void NotifyCapabilityChange()
        {
            //Get the capability list of Request from PhysicsServer and 
            //package the list as RequestCapability
            Collection<RequestName> list = PhysicsServer.Instance.GetRequestCapabilityList();
            RequestCapability requestCap = new RequestCapability(list);
            
            NotifyCapabilityChange(requestCap, null);
        }

        private void NotifyCapabilityChange(object result, Exception ex)
        {
            //Package the content as PhysicsWorkerCompletedEventArgs 
            //and call PhysicsServer to complete the event
            Ticket ticket = new Ticket();

            // RequestId 0 marks a server-wide event; it is never used as a ticket, since
            // IssueTicket replaces 0.
            ticket.RequestId = 0;
            ticket.SubmissionId = null;

            PhysicsWorkerCompletedEventArgs eventArgs = new PhysicsWorkerCompletedEventArgs(result, ex, false, ticket);
            NotifyCapabilityChanged(eventArgs);
        }

        private Thread m_eventThread;
        private ProcessingQueue<EventItem> m_eventQueue;

        private void InitializeResultEventThread()
        {
            m_eventQueue = new ProcessingQueue<EventItem>();
            m_eventThread = new Thread(ProcessResult);
            m_eventThread.IsBackground = true;
            m_eventThread.Name = "CdfPtbResultEvent";
            m_eventThread.Start();
        }

        /// <summary>
        /// Delivers one queued event at a time in the order sent, so handlers for a ticket see
        /// progress before completion.
        /// </summary>
        private void ProcessResult()
        {
            try
            {
                while (true)
                {
                    EventItem eventItem = m_eventQueue.Receive();

                    if (eventItem != null)
                    {
                        switch (eventItem.Id)
                        {
                            case EventID.Completion:
                                PhysicsWorkerCompletedEventArgs args1
                                    = (PhysicsWorkerCompletedEventArgs)eventItem.EventArgs;
                                // Events for tickets with no registered handler are dropped.
                                if (m_completeEventTable.ContainsKey(args1.UserState.RequestId))
                                {
                                    if (m_completeEventTable[args1.UserState.RequestId] != null)
                                    {
                                        m_completeEventTable[args1.UserState.RequestId]
                                            (this, (PhysicsWorkerCompletedEventArgs)eventItem.EventArgs);
                                    }
                                }
                                break;
                            case EventID.ProgressChanged:
                                PhysicsIncrementalResultsChangedEventArgs args2
                                    = (PhysicsIncrementalResultsChangedEventArgs)eventItem.EventArgs;
                                if (m_progressChangedEventTable.ContainsKey(args2.UserState.RequestId))
                                {
                                    if (m_progressChangedEventTable[args2.UserState.RequestId] != null)
                                    {
                                        m_progressChangedEventTable[args2.UserState.RequestId](this,
                                        (PhysicsIncrementalResultsChangedEventArgs)eventItem.EventArgs);
                                    }
                                }
                                break;
                            case EventID.CapabilityReady:
                            case EventID.CapabilityChanged:
                                if (m_capabilityChangedEvent != null)
                                {
                                    m_capabilityChangedEvent(this,
                                         (PhysicsWorkerCompletedEventArgs)eventItem.EventArgs);
                                }
                                break;
                            case EventID.TriggerStateChanged:
                                PhysicsWorkerCompletedEventArgs args3
                                    = (PhysicsWorkerCompletedEventArgs)eventItem.EventArgs;
                                if (m_triggerStateChangedEventTable.ContainsKey(args3.UserState.RequestId))
                                {
                                    if (m_triggerStateChangedEventTable[args3.UserState.RequestId] != null)
                                    {
                                        m_triggerStateChangedEventTable[args3.UserState.RequestId]
                                            (this, (PhysicsWorkerCompletedEventArgs)eventItem.EventArgs);
                                    }
                                }
                                break;
                            default:
                                throw new InvalidOperationException("eventItem.Id has an invalid value");
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        private enum State
        {
            Undefined,
            Shuttingdown,
            Running,
            UnhandledExceptionOccurred
        }

        private static int IssueTicket(IDataRequest container)
        {
            // Example: RequestId 0 gets the next counter value such as 100001; RequestId 42 is
            // kept as 42.
            int ticket = container.Id.RequestId;
            if (ticket == 0)
            {
                ticket = Interlocked.Increment(ref s_ticket);
            }
            return ticket;
        }

        /// <summary>
        /// Store the data container with a special primal key in the 
        /// hash list, and duplicate the container object before 
        /// adding into the hashtable
        /// </summary>
        /// <param name="container">Will be add to the hash list</param>
        private void SaveInContainerList(int ticket, IDataRequest container)
        {
            m_ticketKeyedContainerList[ticket] = container.Clone();
        }

        /// <summary>
        /// Execute the action
        /// </summary>
        /// <param name="container">ActionRequest</param>
        private void ExecuteActionRequest(IActionRequest container)
        {
            AddToProcessQueue(container);
        }

        private void AddToProcessQueue(IActionRequest actionRequest)
        {
            if (actionRequest != null)
            {
                RequestSet requestSet = new RequestSet(actionRequest);

                FillWithReferredContainers(ref requestSet,
                    ((IActionRequest)actionRequest).ReferencingTickets);

                lock (m_lockForQueue)
                {
                    m_requestQueue.Send(requestSet);
                }
            }
        }

        /// <summary>
        /// Collects every container reachable through ReferencingTickets; recursion stops where
        /// AddDataRequest returns false, which also ends reference cycles.
        /// </summary>
        private void FillWithReferredContainers(ref RequestSet requestSet, Collection<int> ticketList)
        {
            IDataRequest container;
            foreach (int ticket in ticketList)
            {
                container = (IDataRequest)m_ticketKeyedContainerList[ticket];

                if (requestSet.AddDataRequest(container))
                {
                    FillWithReferredContainers(ref requestSet, ((IDataRequest)container).ReferencingTickets);
                }
            }
        }
    }
}
