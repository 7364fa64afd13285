/*
 * Runs one action of a transaction against a shared parameter cache that maps DataElements to
 * proposed or current values. Execute first snapshots every non-transient cached element. It then
 * runs the optional pre-action (coupling) delegate, or writes changed cached proposals into the
 * elements, and builds device arguments from the cache. Next it invokes the post-action delegate
 * through the transaction and copies by-ref outputs and the return value back into the cache and
 * elements. The two phases run under DataElement.LockAll with different states. The static
 * InnerExecute drives a whole transaction: it adds each set request's proposed value, seeds
 * response values, commits with transaction.Execute, then builds responses.
 */
namespace Agilent.Cdf.Api.UI.UIAdapters
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;
    using Agilent.Cdf.Api;
    using Agilent.Cdf.Api.Portability;
    using Agilent.Cdf.Api.UI.Scpi;
    using Agilent.Cdf.Api.UI.UIAdapters;

    /// <summary>
    /// The UIAction should not be subscribed to outside of the DFU implementation.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class UIAction : Action
    {
        /// <summary>
        /// DictionaryBasedDelegate is used to specify a client method that accepts a 
        /// dictionary of parameters instead of accepting a number of individual parameters.
        /// </summary>
        /// <param name="d"> The dictionary of data element parameters. The keys are the data elements and the values are the data element values.</param>
        /// <param name="session"> The device object</param>
        public delegate void DictionaryBasedDelegate(IDictionary d, SessionId session);

        /// <summary>
        /// Argument elements in delegate parameter order; never null after construction, and free
        /// of null or reference-duplicate items (below 10000 items).
        /// </summary>
        private DataElement[] m_argumentDataElements;
        /// <summary>
        /// Receives the post-action delegate's return value; null means the return value is
        /// ignored.
        /// </summary>
        private DataElement m_returnedDataElement;
        private Delegate m_postActionDelegate;
        private Delegate m_preActionDelegate;
        /// <summary>
        /// Set by ValidateMethodArguments. Because the post-action delegate is validated after the
        /// pre-action one, its type decides the final value. When true, the device delegate
        /// receives the whole argument array as one parameter.
        /// </summary>
        private bool m_passArgDataDirect;
        /// <summary>
        /// Defaults to false, which means the device action runs even when nothing changed.
        /// </summary>
        private bool m_runDeviceActionOnlyIfSomethingChanged;
        /// <summary>
        /// Filled by Execute from the cache and then read and overwritten by
        /// RunDeviceActionAndStoreResults, so the two must run in that order on the same instance.
        /// </summary>
        private object[] deviceActionParameters;

        /// <summary>
        /// Constructs a new UIAction
        /// </summary>
        protected UIAction()
        {
        }

        /// <summary>
        /// Constructs a new UIAction
        /// </summary>
        /// <param name="postActionDelegate">The method to execute on the device.</param>
        /// <param name="returnedDataElement">The <see cref="DataElement"/> to be set with the return value of the delegate.</param>
        /// <param name="argumentDataElements">The arguements <see cref="DataElement"/> used by the delegate.</param>
        /// <exception cref="ArgumentOutOfRangeException">The delegate is null but returnedDataElement is not.</exception>
        /// <exception cref="ArgumentException">argumentDataElements holds a null or duplicate item,
        /// the number of DataElements in argumentDataElements does not match the
        /// number of parameters in the delegate, or the delegate returns void but returnedDataElement is not null.</exception>
        protected UIAction(Delegate postActionDelegate, DataElement returnedDataElement, DataElement[] argumentDataElements)
            : this(null, postActionDelegate, returnedDataElement, argumentDataElements)
        {
        }

        /// <summary>
        /// Constructs a new UIAction
        /// </summary>
        /// <param name="preActionDelegate">The pre-action method to execute on the device. This is essentially a coupling method.</param>
        /// <param name="postActionDelegate">The post-action method to execute on the device.</param>
        /// <param name="returnedDataElement">The <see cref="DataElement"/> to be set with the return value of the delegate.</param>
        /// <param name="argumentDataElements">The arguments <see cref="DataElement"/> used by the delegate.</param>
        /// <exception cref="ArgumentOutOfRangeException">The post-action delegate is null but returnedDataElement is not.</exception>
        /// <exception cref="ArgumentException">argumentDataElements holds a null or duplicate item,
        /// the number of DataElements in argumentDataElements does not match the
        /// number of parameters in a delegate, or a delegate returns void but returnedDataElement is not null.</exception>
        protected UIAction(Delegate preActionDelegate, Delegate postActionDelegate, DataElement returnedDataElement, DataElement[] argumentDataElements)
        {
            // With an empty array, a delegate taking parameters fails the count check below.
            if (argumentDataElements == null)
            {
                argumentDataElements = new DataElement[0]; // All "null" checks are much easier if we can assume this isn't null.
            }

            // Runs before delegate validation, so a null or repeated element is reported even when
            // the delegates would otherwise pass.
            CheckForDuplicateEntries(argumentDataElements);

            if (preActionDelegate != null)
            {
                ValidateMethodArguments(preActionDelegate, returnedDataElement, argumentDataElements);
            }

            // Runs even when postActionDelegate is null, which rejects a non-null
            // returnedDataElement without a method to produce it.
            ValidateMethodArguments(postActionDelegate, returnedDataElement, argumentDataElements);

            m_argumentDataElements = argumentDataElements;
            m_returnedDataElement = returnedDataElement;
            m_preActionDelegate = preActionDelegate;
            m_postActionDelegate = postActionDelegate;
        }

        #region Execution
        /// <summary>
        /// Compares every pair by reference, so n items cost n(n-1)/2 checks; for 4 items that is
        /// 6. At 10000 items or more, both the null check and the duplicate check are skipped
        /// entirely.
        /// </summary>
        private static void CheckForDuplicateEntries(DataElement[] argumentData)
        {
            if (argumentData.Length < 10000)
            {
                // If the array is huge, skip this check to avoid a big perf hit
                for (int i = 0; i < argumentData.Length; ++i)
                {
                    if (argumentData[i] == null)
                    {
                        string msg = string.Format(CultureInfo.InvariantCulture,
                            "null items in array at index {0}", i);
                        throw new ArgumentException(msg, "argumentData");
                    }

                    for (int j = i + 1; j < argumentData.Length; ++j)
                    {
                        // Uses reference identity, so two distinct elements that compare equal
                        // through Equals are still accepted.
                        if (object.ReferenceEquals(argumentData[i], argumentData[j]))
                        {
                            string msg = string.Format(CultureInfo.InvariantCulture,
                                "Duplicate item in array at index {0} and {1}.", i, j);
                            throw new ArgumentException(msg, "argumentData");
                        }
                    }
                }
            }
        }

        /// <exception cref="ArgumentOutOfRangeException">A null method was given a return value</exception>
        /// <exception cref="ArgumentException">Argument count mismatch or return value for a void method</exception>
        private void ValidateMethodArguments(Delegate @delegate, DataElement returnData, DataElement[] argumentData)
        {
            // Checks a delegate against the argument and return elements. A null delegate may not
            // have a return element. Dictionary-based and nonstandard remote delegates skip the
            // count check. Any other delegate must take exactly one parameter per argument
            // element, and a void delegate may not have a return element.
            if (@delegate == null)
            {
                if (returnData != null)
                {
                    throw new ArgumentOutOfRangeException("returnData", "A <null> method cannot have a return value");
                }
            }
            else
            {
                if (@delegate is DictionaryBasedDelegate)
                {
                    // Returns without touching m_passArgDataDirect, so a dictionary delegate keeps
                    // whatever value an earlier validation set.
                    return;
                }

                // These delegates get the argument array packed as a single parameter at
                // invocation, so their own parameter count is not compared.
                if (@delegate is WDExtensions.NonstandardRemoteCommand ||
                    @delegate is WDExtensions.NonstandardRemoteQuery)
                {
                    m_passArgDataDirect = true;
                    return;
                }

                m_passArgDataDirect = false;

                int parameterCount = AgilentDelegate.Method(@delegate).GetParameters().Length;
                if (parameterCount != argumentData.Length)
                {
                    string msg = string.Format(
                        CultureInfo.InvariantCulture,
                        "Number of DataElements do not match number of parameters in the Delegate.");
                    throw new ArgumentException(msg, "argumentData");
                }

                // A non-void method with null returnData is allowed; its return value is then
                // dropped.
                if (AgilentDelegate.Method(@delegate).ReturnType.Equals(typeof(void)))
                {
                    if (returnData != null)
                    {
                        string msg = string.Format(
                            CultureInfo.InvariantCulture,
                            "The Delegates return type is void, so returnData should be null.");
                        throw new ArgumentException(msg, "returnData");
                    }
                }
            }
        }

        /// <summary>
        /// Builds the device delegate's arguments in m_argumentDataElements order from the cache.
        /// An element with no cached value, or a cached null, is added with its current Value. A
        /// transient element without a cached value throws, because it has no meaningful current
        /// value.
        /// </summary>
        private object[] RetrieveDeviceActionMethodArguments(IDictionary parameterCache)
        {
            if (m_argumentDataElements == null)
            {
                return null;
            }

            int argumentCount = m_argumentDataElements.Length;

            // Repeats the parameter-count rule at run time for ordinary delegates; dictionary and
            // direct-pass delegates are exempt, as in validation.
            if (m_postActionDelegate != null && !(m_postActionDelegate is DictionaryBasedDelegate) && !m_passArgDataDirect &&
                AgilentDelegate.Method(m_postActionDelegate).GetParameters().Length != argumentCount)
            {
                throw new TargetParameterCountException("The number of parameters on the registered "
                                                        + "method does not match the number of parameters in the MethodParameters array");
            }

            object[] actionParams = new object[argumentCount];
            for (int i = 0; i < argumentCount; ++i)
            {
                IArgument dataElement = m_argumentDataElements[i];

                if (parameterCache[dataElement] == null)
                {
                    if (dataElement is TransientDataElement)
                    {
                        throw new ArgumentException("A NumericSuffixDataElement was passed in the methodArgument array whilst constructing "
                                                  + "a Command/QueryUIAction, but this suffix isn't actually used in the currently executing "
                                                  + "SCPI command");
                    }

                    parameterCache.Add(dataElement, dataElement.Value);
                }

                actionParams[i] = parameterCache[dataElement];
            }

            return actionParams;
        }

        /// <summary>
        /// Builds the coupling delegate's arguments like the device path. Non-transient arguments
        /// missing from oldValues also get a baseline, so changes to arguments absent from the
        /// original cache can still be detected. Unlike the device path, an uncached transient
        /// element is read from its Value instead of throwing.
        /// </summary>
        private object[] RetrieveCouplingMethodArguments(IDictionary parameterCache, Hashtable oldValues)
        {
            if (m_argumentDataElements == null)
            {
                return null;
            }

            int argumentCount = m_argumentDataElements.Length;

            if (m_preActionDelegate != null && !(m_preActionDelegate is DictionaryBasedDelegate) &&
                AgilentDelegate.Method(m_preActionDelegate).GetParameters().Length != argumentCount)
            {
                throw new TargetParameterCountException("The number of parameters on the registered "
                                                        + "method does not match the number of parameters in the MethodParameters array");
            }

            object[] actionParams = new object[argumentCount];
            for (int i = 0; i < argumentCount; ++i)
            {
                IArgument dataElement = m_argumentDataElements[i];

                if (!(dataElement is TransientDataElement) && !oldValues.Contains(dataElement))
                {
                    oldValues.Add(dataElement, dataElement.Value);
                }

                if (parameterCache[dataElement] == null)
                {
                    object val = dataElement.Value;

                    parameterCache.Add(dataElement, val);
                }

                actionParams[i] = parameterCache[dataElement];
            }

            return actionParams;
        }

        /// <summary>
        /// Overwrites every non-transient cache entry with the element's current Value, leaving
        /// transient entries as they are.
        /// </summary>
        private static void UpdateCache(IDictionary parameterCache)
        {
            // Make a temporary copy of the keys in the dictionary to avoid "collection modified exception" when calling the DictionaryBasedDelegate when the keys 
            // are not defined literally as parameters.
            ArrayList dataElements = new ArrayList(parameterCache.Keys);

            foreach (DataElement dataElement in dataElements)
            {
                if (!(dataElement is TransientDataElement))
                {
                    parameterCache[dataElement] = ((IArgument)dataElement).Value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Specifies whether or not the post-action (device) method will be executed if none of the settings managed by this UIAction changed <i>as a 
        /// result of the request</i>
        /// </summary>
        public bool RunDeviceActionOnlyIfSomethingChanged
        {
            get
            {
                return m_runDeviceActionOnlyIfSomethingChanged;
            }

            set
            {
                m_runDeviceActionOnlyIfSomethingChanged = value;
            }
        }

        #region Execute OLD API
        /// <summary>
        /// Writes each coupling-proposed argument that differs from the element's current value. A
        /// DoubleDataElement value is converted to double, rounded by the element and converted
        /// back before being set. An InstrumentException from one element is published on the
        /// session and the loop continues with the rest.
        /// </summary>
        private void SetCoupledSettings(object[] proposedArgs, ArrayList modifiedDataElementParameters, SessionId sessionId)
        {
            if (proposedArgs != null)
            {
                for (int i = 0; i < proposedArgs.Length; ++i)
                {
                    IArgument dataElement = m_argumentDataElements[i];
                    if (!(dataElement is TransientDataElement) && !dataElement.Value.Equals(proposedArgs[i]))
                    {
                        DoubleDataElement dde = m_argumentDataElements[i] as DoubleDataElement;
                        if (dde != null)
                        {
                            proposedArgs[i] = dde.Downcast(dde.Round((double)dde.Upcast(proposedArgs[i])));
                        }

                        try
                        {
                            m_argumentDataElements[i].SetValue(proposedArgs[i], sessionId);
                        }
                        catch (InstrumentException ex)
                        {
                            sessionId.Publish(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Invokes the coupling delegate and applies what it proposes. A dictionary delegate
        /// receives the cache and session, and the argument array is then reread from the cache so
        /// its dictionary edits are picked up. Other delegates receive the array directly. If
        /// TryInvoke fails, nothing is written.
        /// </summary>
        private void RunPreAction(IDictionary parameterCache, UITransaction transaction, ArrayList modifiedDataElementParameters, Hashtable oldValues)
        {
            object[] executeMethodArguments = RetrieveCouplingMethodArguments(parameterCache, oldValues);

            object returnedCouplingProposedValues;
            if (m_preActionDelegate is DictionaryBasedDelegate)
            {
                if (!transaction.TryInvoke(m_preActionDelegate, new object[] { parameterCache, transaction.SessionId }, out returnedCouplingProposedValues))
                {
                    return;
                }

                for (int i = 0; i < executeMethodArguments.Length; i++)
                {
                    executeMethodArguments[i] = parameterCache[m_argumentDataElements[i]];
                }
            }
            else if (!transaction.TryInvoke(m_preActionDelegate, executeMethodArguments, out returnedCouplingProposedValues))
            {
                return;
            }

            SetCoupledSettings(executeMethodArguments, modifiedDataElementParameters, transaction.SessionId);
        }

        private static void InvalidateDataElements(ArrayList modifiedDataElementParameters)
        {
            if (modifiedDataElementParameters.Count > 0)
            {
                foreach (DataElement dataElement in modifiedDataElementParameters)
                {
                    dataElement.Invalidate();
                }
            }
        }

        /// <summary>
        /// Stores settings either through the coupling delegate or directly from the cache, and
        /// records in modifiedDataElementParameters every non-transient element whose value now
        /// differs from its snapshot in oldValues. Finally, every snapshotted element's current
        /// value is written back into the cache, so the device action sees the values the elements
        /// actually hold.
        /// </summary>
        private void DoCouplingAndStoreSettings(IDictionary parameterCache, UITransaction transaction, ArrayList modifiedDataElementParameters, Hashtable oldValues)
        {
            DataElement d;
            if (m_preActionDelegate != null)
            {
                RunPreAction(parameterCache, transaction, modifiedDataElementParameters, oldValues);

                // After coupling, every cached non-transient element is compared with its
                // snapshot, so elements the delegate changed indirectly are caught too.
                foreach (Object o in parameterCache.Keys)
                {
                    if (!(o is TransientDataElement))
                    {
                        d = (DataElement) o;

                        if (!((IArgument)o).Value.Equals(oldValues[o]))
                        {
                            modifiedDataElementParameters.Add(d);
                        }
                    }
                }
            }
            else
            {
                foreach (Object o in parameterCache.Keys)
                {
                    // Without coupling, only cached proposals that differ from the element's
                    // current value are written.
                    if (!(o is TransientDataElement) && !((IArgument)o).Value.Equals(parameterCache[o]))
                    {
                        d = (DataElement)o;

                        d.SetValue(parameterCache[o], transaction.SessionId);

                        // Compares again after SetValue, so an element is listed only if its
                        // stored value ended up different from the snapshot.
                        if (!((IArgument)o).Value.Equals(oldValues[o]))
                        {
                            modifiedDataElementParameters.Add(d);
                        }
                    }
                }                
            }

            foreach (Object key in oldValues.Keys)
            {
                // Also adds argument baselines that RetrieveCouplingMethodArguments recorded for
                // elements not originally in the cache.
                parameterCache[key] = ((IArgument)key).Value;
            }
        }

        /// <summary>
        /// Invokes the device delegate and stores its outputs. Returns false only when TryInvoke
        /// fails, in which case nothing is stored. Otherwise by-ref outputs and the return value go
        /// into the cache, and changed argument elements are set and listed in
        /// modifiedDataElementResponses.
        /// </summary>
        private bool RunDeviceActionAndStoreResults(IDictionary parameterCache, UITransaction transaction, ArrayList modifiedDataElementResponses)
        {
            object returnedValue;
            object[] executeMethodArguments;
            if (m_passArgDataDirect)
            {
                // The nonstandard remote delegates take the whole argument array as their only
                // parameter.
                executeMethodArguments = new object[] { deviceActionParameters };
            }
            else if (m_postActionDelegate is DictionaryBasedDelegate)
            {
                executeMethodArguments = new object[] { parameterCache, transaction.SessionId };
            }
            else
            {
                // Passes deviceActionParameters itself, so by-ref outputs left in the array are
                // visible in the loop below.
                executeMethodArguments = deviceActionParameters;
            }

            if (!transaction.TryInvoke(m_postActionDelegate, executeMethodArguments, out returnedValue))
            {
                return false;
            }

            if (m_postActionDelegate is DictionaryBasedDelegate)
            {
                // A dictionary delegate reports outputs through the cache, so the argument array
                // is refreshed from it before storing.
                for(int i = 0; i < deviceActionParameters.Length; i++)
                {
                    deviceActionParameters[i] = parameterCache[m_argumentDataElements[i]];
                }
            }

            DataElement.LockAll(DataElement.State.StoringReturnsFromMainAction);
            try
            {
                // Decides which arguments are outputs. For direct-pass and dictionary delegates,
                // every non-transient argument counts. For ordinary delegates, only parameters
                // declared by-ref count.
                for (int i = 0; i < deviceActionParameters.Length; ++i)
                {
                    bool isByRef;
                    if (m_passArgDataDirect)
                    {
                        isByRef = !(m_argumentDataElements[i] is TransientDataElement);
                    }
                    else if (m_postActionDelegate is DictionaryBasedDelegate)
                    {
                        // ScpiParameterArray.ParameterDataElements are a special case, they should always be set if they're in the dictionary that was passed in.
                        isByRef = !(m_argumentDataElements[i] is TransientDataElement);
                    }
                    else
                    {
                        isByRef = AgilentDelegate.Method(m_postActionDelegate).GetParameters()[i].ParameterType.IsByRef;
                    }

                    if (isByRef)
                    {
                        if (parameterCache.Contains(m_argumentDataElements[i]))
                        {
                            parameterCache[m_argumentDataElements[i]] = deviceActionParameters[i];
                        }
                        else
                        {
                            parameterCache.Add(m_argumentDataElements[i], deviceActionParameters[i]);
                        }

                        IArgument d = m_argumentDataElements[i];
                        // Sets and lists the element only when the output differs from its current
                        // value. Each element is listed once even if it reappears.
                        if (d != null && !((IArgument)m_argumentDataElements[i]).Value.Equals(deviceActionParameters[i]))
                        {
                            m_argumentDataElements[i].SetValue(deviceActionParameters[i], transaction.SessionId);

                            if (!modifiedDataElementResponses.Contains(m_argumentDataElements[i]))
                            {
                                modifiedDataElementResponses.Add(m_argumentDataElements[i]);
                            }
                        }
                    }
                }

                // The return value is always cached, but it is pushed into the element itself only
                // for ScpiParameterArray.ParameterDataElement and only when it differs.
                if (m_returnedDataElement != null)
                {
                    if (parameterCache.Contains(m_returnedDataElement))
                    {
                        parameterCache[m_returnedDataElement] = returnedValue;
                    }
                    else
                    {
                        parameterCache.Add(m_returnedDataElement, returnedValue);
                    }

                    IArgument d = m_returnedDataElement;
                    if (d != null && m_returnedDataElement is Agilent.Cdf.Api.UI.Scpi.ScpiParameterArray.ParameterDataElement && !((IArgument)m_returnedDataElement).Value.Equals(returnedValue))
                    {
                        m_returnedDataElement.SetValue(returnedValue, transaction.SessionId);
                    }

                }

                // Refreshes the cache with what each changed element actually stored after
                // SetValue.
                foreach (DataElement item in modifiedDataElementResponses)
                {
                    if (parameterCache.Contains(item))
                    {
                        parameterCache[item] = ((IArgument)item).Value;
                    }
                }                
            }
            finally
            {
                // Runs even if storing throws, so the lock taken above is always released.
                DataElement.UnlockAll();
            }
            
            return true;
        }

        #region Events
        /// <summary>
        /// Occurs when <see cref = "Execute(IDictionary, UITransaction)"/> is called. When subscribing to the event the user
        /// must be careful to not call any method that could called this method again, resulting in
        /// an endless loop of recursive calls.
        /// </summary>
        public event EventHandler<EventArgs> ActionExecuting;

        private void OnActionExecuting(EventArgs e)
        {
            // Copies the handler into a local, so a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            EventHandler<EventArgs> handler = ActionExecuting;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Occurs at the end of <see cref = "Execute(IDictionary, UITransaction)"/>.
        /// Use this event to execute operations after an action has been executed.
        /// </summary>
        public event EventHandler<EventArgs> ActionExecuted;

        private void OnActionExecuted(EventArgs e)
        {
            EventHandler<EventArgs> handler = ActionExecuted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        /// <returns><c>true</c> if all registered parameterset methods were invoked; otherwise, <c>false</c>.</returns>
        internal virtual bool Execute(IDictionary parameterCache, UITransaction transaction)
        {
            // ActionExecuting fires before any work, and ActionExecuted fires in the finally
            // block, so subscribers see the second event even when Execute throws or returns
            // false.
            this.OnActionExecuting(EventArgs.Empty);

            try
            {
                ArrayList modifiedDataElementParameters = new ArrayList();
                ArrayList modifiedDataElementResponses = new ArrayList();
                
                // Locks all elements in PreAction state while snapshotting, coupling and building
                // device arguments. The finally block below releases the lock before invalidation
                // and the device action.
                DataElement.LockAll(DataElement.State.PreAction);
                try
                {
                    Hashtable oldValues = new Hashtable();
                    try
                    {
                        // The foreach casts each key to DataElement, so any other key type raises
                        // InvalidCastException, which is rethrown below as an ArgumentException
                        // with guidance.
                        foreach (DataElement o in parameterCache.Keys)
                        {
                            if (!(o is TransientDataElement))
                            {
                                oldValues.Add(o, ((IArgument)o).Value);
                            }
                        }
                    }
                    catch (InvalidCastException ex)
                    {
                        throw new ArgumentException(
                            "One of the items in transaction cache is not a DataElement. If you've used a GroupSetRequest with a CommandUIAction please "
                            + "use a GroupCommandUIAction instead. See the inner exception for details.",
                            ex);
                    }

                    // With no coupling delegate and at most one cache entry, nothing is written
                    // through SetValue and no change is recorded. If
                    // RunDeviceActionOnlyIfSomethingChanged is true, the device action is then
                    // skipped.
                    if (m_preActionDelegate != null || parameterCache.Count > 1)
                    {
                        DoCouplingAndStoreSettings(parameterCache, transaction, modifiedDataElementParameters, oldValues);
                    }
                    
                    // Stored in the field for RunDeviceActionAndStoreResults, which reads it after
                    // the lock is released.
                    deviceActionParameters = RetrieveDeviceActionMethodArguments(parameterCache);
                }
                finally
                {
                    DataElement.UnlockAll();
                }

                // Modified parameters are invalidated only after UnlockAll, outside the PreAction
                // lock.
                InvalidateDataElements(modifiedDataElementParameters);

                // The device action runs when a post-action delegate exists and either the flag is
                // off or at least one parameter changed. For example, with the flag on and no
                // changes, this is skipped and Execute still returns true.
                if (m_postActionDelegate != null && 
                    ((modifiedDataElementParameters.Count > 0 && m_runDeviceActionOnlyIfSomethingChanged) || !m_runDeviceActionOnlyIfSomethingChanged) &&
                    !RunDeviceActionAndStoreResults(parameterCache, transaction, modifiedDataElementResponses))
                {
                        return false;
                }

                InvalidateDataElements(modifiedDataElementResponses);
                return true;
            }
            finally
            {
                this.OnActionExecuted(EventArgs.Empty);
            }
        }
        #endregion

        #region Common Execute Methods
        /// <summary>
        /// Executes a number of parameter set requests within a CDF transaction.
        /// </summary>
        /// <param name="parameterSetRequests">requests defining the parameter-set requests for the transaction.</param>
        /// <param name="responseRequests">requests defining the parameters to query</param>
        /// <param name="transaction">the active transaction.</param>
        /// <returns><c>true</c> if the transaction was executed without an error; otherwise, <c>false</c>.</returns>
        internal static bool InnerExecute(ParameterSetRequest[] parameterSetRequests,
            ResponseRequest[] responseRequests,
            UITransaction transaction)
        {
            // executed becomes true only when transaction.Execute completes, so the method returns
            // false if any set fails, the commit is skipped, or a GUI session swallows a commit
            // error.
            bool overallSetSucceded = true;
            bool executed = false;

            // When parameterSetRequests is null, this whole block is skipped, including response
            // seeding, and control goes straight to the commit.
            if (parameterSetRequests != null)
            {
                // Stop programmatic changes from affecting the data elements being acted upon.
                DataElement.LockAll();
                try
                {
                    // Adds each request's proposed value to the transaction in order. A failed
                    // request clears overallSetSucceded and stops the loop unless that request has
                    // ContinueOnFail. Any failure prevents the commit below.
                    for (int index = 0; index < parameterSetRequests.Length; ++index)
                    {
                        if (parameterSetRequests[index] == null)
                        {
                            throw new ArgumentException("one of the parameter set requests is null, please make sure"
                                                       +" none of the requests are null (remember that CreateRequest calls"
                                                       +" can return null, so check them first)");
                        }

                        parameterSetRequests[index].AddProposedValue(transaction);                        

                        if (!parameterSetRequests[index].SetOk)
                        {
                            overallSetSucceded = false;
                            if (!parameterSetRequests[index].ContinueOnFail)
                            {                                
                                break;
                            }
                        }
                    }

                    // Seeds the transaction with the current value of each response element not
                    // already present, so responses can be built from the transaction after
                    // commit. Requests with a null DataElement are skipped.
                    if (responseRequests != null)
                    {
                        for (int index = 0; index < responseRequests.Length; ++index)
                        {
                            if (responseRequests[index] == null)
                            {
                                throw new ArgumentException("one of the response requests is null, please make sure"
                                                        +" none of the requests are null");
                            }

                            IArgument d = responseRequests[index].DataElement;
                            if (d != null)
                                if (transaction == null)
                                {
                                    throw new ArgumentNullException("transaction");
                                }
                                else
                                {
                                    if (!transaction.HaveValue(responseRequests[index].DataElement))
                                    {
                                        transaction.AddValue(responseRequests[index].DataElement, d.Value);
                                    }
                                }
                        }
                    }
                }
                finally
                {
                    DataElement.UnlockAll();
                }
            }

            // Commits only when every set request succeeded; otherwise no device work runs and
            // responses are not built.
            if (overallSetSucceded)
                if (transaction == null)
                {
                    throw new ArgumentNullException("transaction");
                }
                else
                {
                    // Make sure all of our proposedvalue requests have been committed.
                    try
                    {
                        transaction.Execute();
                        executed = true;
                    }
                    catch (InstrumentException error)
                    {
                        // For GUI sessions the error is published instead of rethrown; responses
                        // are still built, but the method returns false.
                        if (transaction.SessionId.SessionType == SessionType.Gui)
                        {
                            transaction.SessionId.Publish(error);
                        }
                        else
                        {
                            throw;
                        }
                    }

                    // Response building runs under a fresh lock and does not depend on
                    // parameterSetRequests being non-null.
                    if (responseRequests != null)
                    {
                        DataElement.LockAll();
                        try
                        {
                            for (int index = 0; index < responseRequests.Length; ++index)
                            {
                                if (responseRequests[index] == null)
                                {
                                    throw new ArgumentException("one of the response requests is null, please make sure"
                                                               + " none of the requests are null");
                                }                                

                                responseRequests[index].BuildResponse(transaction);                                      
                            }
                        }
                        finally
                        {
                            DataElement.UnlockAll();
                        }
                    }
                }

            return executed;
        }

        #region Create Requests
        /// <summary>
        /// Creates an array of ParameterSetRequest objects. This method is a convenience method that
        /// creates ParameterSetRequest in bulk.
        /// </summary>
        /// <param name="dataElements">The <see cref="DataElement"/>s to set.</param>
        /// <param name="values">The values of the <see cref="DataElement"/>s.</param>
        /// <returns>An array of <see cref="ParameterSetRequest"/>s.</returns>
        protected static ParameterSetRequest[] CreateParameterSetRequests(DataElement[] dataElements, object[] values)
        {
            // Pairs dataElements[i] with values[i] by index, so the two arrays must be the same
            // length. Null arrays throw on the Length access.
            if (dataElements.Length != values.Length)
            {
                throw new ArgumentException(
                    "the data element array must be the same length as the input value array");
            }

            ParameterSetRequest[] parameters = new ParameterSetRequest[values.Length];
            for (int i = 0; i < values.Length; ++i)
            {
                parameters[i] = new ParameterValueSetRequest(dataElements[i], values[i], true);
            }

            return parameters;
        }
        #endregion
        #endregion
    }
}
