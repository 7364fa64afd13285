/*
 * Proposes a numeric setting's MaxValue whatever its current value; SetOk turns true only if
 * AddValue did not throw on a duplicate.
 */
namespace Agilent.Cdf.Api.UI.UIAdapters
{
	public class ParameterSetToMaxRequest : ParameterSetRequest
	{
		private DoubleDataElement m_dataElement;
		internal ParameterSetToMaxRequest(DoubleDataElement dataElement, bool continueOnFail)
			: base(continueOnFail)
		{
			this.m_dataElement = dataElement;
		}

		internal override void AddProposedValue(UITransaction t)
		{
			t.AddValue(m_dataElement, m_dataElement.MaxValue);
			m_setOk = true;
		}
	}
}
