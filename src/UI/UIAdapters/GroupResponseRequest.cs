/*
 * Answers a response request with the object that a UI transaction returns for one data element
 * group; the base constructor is given null.
 */
using Agilent.Cdf.Api.UI.UIAdapters;

namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Summary description for GroupResponseRequest.
    /// </summary>
    public class GroupResponseRequest : ResponseRequest
    {

        private DataElementGroup m_dataElementGroup;

        internal GroupResponseRequest(DataElementGroup dataElementGroup) : base(null)
        {
            m_dataElementGroup = dataElementGroup;
        }

        internal override void BuildResponse(UITransaction t)
        {
            // The group stored at construction is the lookup key, so Response comes from that
            // transaction.
            Response = t.GetObject(m_dataElementGroup);
        }
    }
}
