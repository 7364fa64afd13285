/*
 * Proposes the next value of a numeric setting by stepping stepCount times from its current value
 * through the adapter's step provider.
 */
namespace Agilent.Cdf.Api.UI.UIAdapters
{
	public class ParameterSetBySteppingRequest : ParameterSetRequest
	{
		private NumericUIAdapter m_uiAdapter;
		private int m_stepCount;
		internal ParameterSetBySteppingRequest(NumericUIAdapter uiAdapter, int stepCount, bool continueOnFail)
			: base(continueOnFail)
		{
			m_stepCount = stepCount;
			m_uiAdapter = uiAdapter;
		}

		internal override void AddProposedValue(UITransaction t)
		{
			object newValue = null;
			if (m_uiAdapter.DataElement is IntDataElement)
			{
				// The current value comes from the element itself, and for an int element the
				// stepped result is cast back to int before it is proposed.
				newValue = (int)((INumericStepProvider)m_uiAdapter).GetNextValue((int)((IArgument)(m_uiAdapter.DataElement)).Value, m_stepCount);
			}
			else
			{
				newValue = ((INumericStepProvider)m_uiAdapter).GetNextValue((double)((IArgument)(m_uiAdapter.DataElement)).Value, m_stepCount);
			}
			t.AddValue(m_uiAdapter.DataElement, newValue);
			// AddValue throws if the element already has a value in the innermost scope, so SetOk
			// turns true only after a successful add.
			m_setOk = true;
		}
	}
}
