/*
 * Proposes a setting's factory default; AddValue throws on an element already valued in the
 * innermost scope, leaving SetOk false.
 */
namespace Agilent.Cdf.Api.UI.UIAdapters
{
	public class ParameterSetToDefRequest : ParameterSetRequest
	{
		private DataElement m_dataElement;
		internal ParameterSetToDefRequest(DataElement dataElement, bool continueOnFail)
			: base(continueOnFail)
		{
			this.m_dataElement = dataElement;
		}

		internal override void AddProposedValue(UITransaction t)
		{
			t.AddValue(m_dataElement, m_dataElement.FactoryDefaultValue);
			m_setOk = true;
		}
	}
}
