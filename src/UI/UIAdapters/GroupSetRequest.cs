/*
 * Queues a whole DataElementGroup value into a UI transaction when its runtime type matches the
 * group's snapshot class, and otherwise publishes an error and records failure in m_setOk.
 */
namespace Agilent.Cdf.Api.UI.UIAdapters
{
    /// <summary>
    /// Represents a request to set a dataelementgroup to a particular value.
    /// </summary>
    public class GroupSetRequest : ParameterSetRequest
    {
        private object m_valueToBeSet;
        private DataElementGroup m_dataElementGroup;

        internal GroupSetRequest(DataElementGroup dataElementGroup, object val, bool continueOnFail)
            : base(continueOnFail)
        {
            m_valueToBeSet = val;
            m_dataElementGroup = dataElementGroup;
        }

        internal override void AddProposedValue(UITransaction transaction)
        {
            if (m_valueToBeSet != null)
            {
                // Requires the exact type; a subclass of SnapshotClassType is rejected.
                if (m_valueToBeSet.GetType() == m_dataElementGroup.SnapshotClassType)
                {
                    transaction.AddObject(m_dataElementGroup, m_valueToBeSet);
                    m_setOk = true;
                }
                else
                {
                    // Reports a data type error that names both the supplied type and the expected
                    // snapshot type; nothing is added to the transaction.
                    transaction.SessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.DataTypeError, DataAccessCustomStrings.ValueNotSameType,
                        m_valueToBeSet.GetType(), m_dataElementGroup.SnapshotClassType.ToString());
                    m_setOk = false;
                }
            }
            else
            {
                // A null value is reported as a system error rather than a type error.
                transaction.SessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.SystemError, DataAccessCustomStrings.NoData);
                m_setOk = false;
            }
        }
    }
}
