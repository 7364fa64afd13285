namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// Represents a request to set a data element to a given value.
	/// </summary>
	public class ParameterValueSetRequest : ParameterSetRequest
	{
		private DataElement m_dataElement;
		private object m_value;

		/// <summary>
		/// Creates the request. A null value (a GUI entry that did not parse; its error has been
		/// reported already) makes a request that fails.
		/// </summary>
		public ParameterValueSetRequest(DataElement dataElement, object value, bool continueOnFail)
			: base(continueOnFail)
		{
			m_dataElement = dataElement;
			m_value = value;
		}

		/// <summary>
		/// Proposes the value, replacing one already in the transaction.
		/// </summary>
		internal override void AddProposedValue(UITransaction transaction)
		{
			if (m_value == null)
			{
				m_setOk = false;
				return;
			}
			transaction.SetValue(m_dataElement, m_value);
			m_setOk = true;
		}
	}
}
