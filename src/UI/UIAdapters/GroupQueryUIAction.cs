namespace Agilent.Cdf.Api.UI.UIAdapters
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using Agilent.Cdf.Api;
    
    /// <summary>
    /// Do not use this class, it is internal to the DFU framework. This class was added to support querying of a set of
    /// related data elements, but you should not subscribe to this action because it is only allowed to run immediately
    /// after a <see cref="GroupCommandUIAction" /> and an exception will be thrown otherwise.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GroupQueryUIAction : QueryUIAction
    {
        #region Private Fields
        private GroupCommandUIAction m_commandOperation;
        #endregion

        #region Constructors
        public GroupQueryUIAction(Delegate couplingMethod, Delegate deviceActionMethod, DataElementGroup dataElementGroup)
            : base(new DataElement[0])
        {
            // All real work is done by this inner command action. This instance has no delegates
            // of its own.
            m_commandOperation = new GroupCommandUIAction(couplingMethod, deviceActionMethod, dataElementGroup, true);
        }
        #endregion

        #region Overrides
        internal override bool Execute(IDictionary parameterCache, UITransaction transaction)
        {
            if (m_isEmptyQuery)
            {
                // The empty instance forwards to the shared no-op QueryUIAction.Empty.
                return ((UIAction) QueryUIAction.Empty).Execute(parameterCache, transaction);
            }
            else
            {
                return ((UIAction) m_commandOperation).Execute(parameterCache, transaction);
            }
        }
        #endregion

        #region Empty Query Implementation
        /// <summary>
        /// Built by the private constructor, so m_commandOperation stays null. Execute never
        /// reaches it because m_isEmptyQuery is true.
        /// </summary>
        private static GroupQueryUIAction m_emptyAction = new GroupQueryUIAction();
        private bool m_isEmptyQuery;

        private GroupQueryUIAction()
            : base(new DataElement[0])
        {
            this.m_isEmptyQuery = true;
        }

        /// <summary>
        /// A static property that provides a virtual NO-Op Action. No actions are created.
        /// </summary>
        public static GroupQueryUIAction Empty
        {
            get
            {
                return m_emptyAction;
            }
        }
        #endregion
    }
}
