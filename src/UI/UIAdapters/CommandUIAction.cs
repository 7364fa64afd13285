using System;
namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Represents an action that will change(add/modify/delete) logical device from
    /// the supplied core object. The user will still have to manage putting this action in a transaction
    /// </summary>
    public class CommandUIAction : UIAction
    {
        #region Fields
        /// <summary>
        /// Shared instance built with no delegate, return value or arguments, so every caller of
        /// Empty receives the same object.
        /// </summary>
        static CommandUIAction m_emptyAction = new CommandUIAction((DataElement[])null);
        #endregion
        #region Private Constructors
        #endregion
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandUIAction(Delegate deviceActionMethod, DataElement methodReturnValue, params DataElement[] methodArguments)
            : base(deviceActionMethod, methodReturnValue, methodArguments)
        {
        }

        public CommandUIAction(Delegate couplingMethod, Delegate deviceActionMethod, DataElement methodReturnValue, DataElement[] methodArguments)
            : base(couplingMethod, deviceActionMethod, methodReturnValue, methodArguments)
        {
        }
        #endregion

        #region Properties        
        /// <summary>
        ///  Represents an empty UIAction. The action does absolutely nothing.
        /// </summary>
        public static CommandUIAction Empty
        {
            get
            {
                return m_emptyAction;
            }
        }
        
        #endregion

        #region Constructors
        /// <summary>
        /// The casts choose the three-argument base constructor with no action method and no return
        /// value; without them the call would be ambiguous with the other overloads.
        /// </summary>
        public CommandUIAction(params DataElement [] dataElements)
            : this((Delegate)null, (DataElement)null, dataElements)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The execute methods wrap themselves in a transaction for the user to make things easier
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public bool Execute(SessionId sessionId, DataElement[] dataElements, object[] values)
        { 
            // Values are paired with data elements by CreateParameterSetRequests before the
            // transactional execute runs.
            return this.Execute(sessionId, UIAction.CreateParameterSetRequests( dataElements, values));
        }

        public bool Execute(SessionId sessionId)
        {
            return Execute(sessionId, (ParameterSetRequest[])null, (ResponseRequest[])null);
        }

        public bool Execute(SessionId sessionId, ParameterSetRequest[] parameterSetRequests)
        {
            return Execute(sessionId, parameterSetRequests, null);
        }

        /// <summary>
        /// A more specialized execute method, we return the responderequest for the request, 
        /// so we can pass it to an invoker to fill the request with data
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="parameterSetRequests"></param>
        /// <param name="responseRequests"></param>
        /// <returns></returns>
        internal bool Execute(SessionId sessionId, ParameterSetRequest[] parameterSetRequests, ResponseRequest[] responseRequests)
        {
            bool success = false;
            using (CommandUITransaction transaction = this.StartTransaction(sessionId))
            {
                // An exception from InnerExecute propagates after disposal; false is returned only
                // when InnerExecute itself reports failure.
                success = InnerExecute(parameterSetRequests, responseRequests, transaction);
            }

            return success;
        }
        #endregion

        // Methods        
        #region Internal Interface
        internal CommandUITransaction StartTransaction(SessionId sessionId)
        {
            return new CommandUITransaction(this, sessionId);
        }
        #endregion

        #region Internal Class Support
        #endregion

        #region Event Handlers
        #endregion
    }
}
