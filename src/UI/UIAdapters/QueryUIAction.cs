namespace Agilent.Cdf.Api.UI.UIAdapters
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The QueryUIAction should not be subscribed to outside of the DFU implementation.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class QueryUIAction : UIAction
    {
        /// <summary>
        /// Has no delegates and no arguments, since the base constructor turns the null array into
        /// an empty one. Executing it only snapshots and couples the cache.
        /// </summary>
        private static QueryUIAction m_emptyAction = new QueryUIAction(null);
        private DataElement[] m_methodInputArguments;

        #region Construction
        /// <summary>
        /// A static property that provides a virtual NO-Op Action. No actions are created.
        /// </summary>
        public static QueryUIAction Empty
        {
            get
            {
                return m_emptyAction;
            }
        }

        /// <summary>
        /// Constructs a query UIAction which runs a device action delegate, returning a data element.
        /// </summary>
        /// <param name="queryCalculationDelegate">The device calculation method to execute on the device whenever 
        /// the Execute method is called.</param>
        /// <param name="methodReturnValue">The return value of the method executed on the device.</param>
        /// <param name="methodArguments">The arguments of the query, passed to the device calculation method.</param>
        public QueryUIAction(Delegate queryCalculationDelegate, DataElement methodReturnValue, params DataElement[] methodArguments) :
            base(queryCalculationDelegate, methodReturnValue, methodArguments)
        {            
            // This is the caller's array as given, which may be null. The base class holds an
            // empty array in that case.
            this.m_methodInputArguments = methodArguments;
        }

        /// <summary>
        /// Constructs a query UIAction which runs a coupling delegate that may set some values, followed by a device action delegate, returning a value
        /// </summary>
        /// <param name="couplingMethod">A coupling method that is executed before the device action whenever the action is executed.</param>
        /// <param name="deviceActionMethod">The device calculation method that will calculate one or more new values from the required arguments.</param>
        /// <param name="methodReturnValue">The return value of the method executed on the device.</param>
        /// <param name="methodArguments">The arguments of the query.</param>
        public QueryUIAction(Delegate couplingMethod, Delegate deviceActionMethod, DataElement methodReturnValue, DataElement[] methodArguments) :
            base(couplingMethod, deviceActionMethod, methodReturnValue, methodArguments)
        {
            this.m_methodInputArguments = methodArguments;
        }

        /// <summary>
        /// Constructs an empty query UIAction which contains the <see cref="DataElement" /> instances that will be affected by the 
        /// query.
        /// </summary>
        /// <param name="dataElements">An array of <see cref="DataElement"/>s that will be queried from the CDF core.</param>
        public QueryUIAction(params DataElement[] dataElements)
            : this(null, null, dataElements)
        {            
        }
        #endregion

        #region Starting/Ending transactions
        internal QueryUITransaction StartTransaction(SessionId sessionId, DataElement[] responses)
        {
            return new QueryUITransaction(this, sessionId, responses);
        }

        /// <param name="sessionId">
        /// Common session identifier. This <see cref="Agilent.Cdf.Api.SessionId"/>
        /// allows multiple <see cref="UIAction">UIActions</see> to share the same
        /// device session.
        /// </param>
        public bool Execute(SessionId sessionId, ParameterSetRequest[] parameterSetRequests, ResponseRequest[] responseRequests)
        {
            bool overallSuccess = false;            
            // The transaction is disposed when InnerExecute returns or throws.
            using (QueryUITransaction transaction = this.StartTransaction(sessionId, null))
            {
                overallSuccess = InnerExecute(parameterSetRequests, responseRequests, transaction);
            }

            return overallSuccess;
        }

        /// <param name="sessionId">
        /// Common session identifier. This <see cref="Agilent.Cdf.Api.SessionId"/>
        /// allows multiple <see cref="UIAction">UIActions</see> to share the same
        /// device session.
        /// </param>
        public bool Execute(SessionId sessionId, ResponseRequest[] responseRequests)
        {
            bool overallSuccess = false;
            using (QueryUITransaction transaction = this.StartTransaction(sessionId, null))
            {
                // An empty array rather than null, so the response values are still registered
                // with the transaction before it executes.
                overallSuccess = InnerExecute(new ParameterSetRequest[0], responseRequests, transaction);
            }

            return overallSuccess;
        }
        #endregion
    }
}
