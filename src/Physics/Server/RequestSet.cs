using System.Collections.ObjectModel;

namespace Agilent.Cdf.Api.Physics.Server
{
    /// <summary>
    /// A Request Set is an instance of a single action request.
    /// </summary>
    /// <remarks>
    /// 
    /// A RequestSet consists of an exactly one IActionRequest 
    /// defining the <i>action</i> to be performed, and
    /// zero or more IDataRequests
    /// defining the data of interest to the client.
    /// 
    /// <para>An action request always requests measurement, 
    /// but other behavior such as
    /// trigger arming can be specified to be done
    /// either before or after, at this implementation's discretion.</para>
    /// 
    /// <para>
    /// Each IDataRequest amongst the RequestSet always must be able 
    /// to be retrieved.
    /// If the action request or any of the IDataRequests cannot be carried out,
    /// the entire RequestSet is considered to be "failed".
    /// </para>
    /// </remarks>

    public class RequestSet
    {
        #region Class member variables

        private IActionRequest m_actionRequest;

        private Collection<IDataRequest> m_dataRequestCollection;

        #endregion

        #region Constructors

        internal RequestSet(IActionRequest actionRequest)
        {
            // Stores a clone, so later changes to the caller's action request do not alter this
            // set.
            m_actionRequest = (IActionRequest) actionRequest.Clone();
            m_dataRequestCollection = new Collection<IDataRequest>();
        }

        #endregion

        #region Properties


        internal IActionRequest ActionRequest
        {
            get { return m_actionRequest; }
        }

        internal Collection<IDataRequest> DataRequestCollection
        {
            get { return m_dataRequestCollection; }
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Ids must be unique within the set. A duplicate is rejected with false and nothing is
        /// added. The check is a linear scan over the requests already held.
        /// </summary>
        internal bool AddDataRequest(IDataRequest dataRequest)
        {
            foreach (IDataRequest p in m_dataRequestCollection)
            {
                if (dataRequest.Id == p.Id)
                {
                    return false; // failure - non-unique Request Id
                }
            }
            // Stores a clone; the caller's object stays separate from the one held here.
            m_dataRequestCollection.Add(dataRequest.Clone());
            return true;
        }

        #endregion
    }
}
