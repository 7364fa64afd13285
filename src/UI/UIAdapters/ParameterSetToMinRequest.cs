namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// A request to set a numeric element to its minimum, as <see cref="ParameterSetToMaxRequest"/> sets it to its maximum.
	/// </summary>
	public class ParameterSetToMinRequest : ParameterSetRequest
	{
		private DoubleDataElement m_dataElement;
		internal ParameterSetToMinRequest(DoubleDataElement dataElement, bool continueOnFail)
			: base(continueOnFail)
		{
			this.m_dataElement = dataElement;
		}

		/// <summary>
		/// Always proposes the element's MinValue, so the request is marked successful without
		/// checking the current value.
		/// </summary>
		internal override void AddProposedValue(UITransaction t)
		{
			t.AddValue(m_dataElement, m_dataElement.MinValue);
			m_setOk = true;
		}
	}
}
