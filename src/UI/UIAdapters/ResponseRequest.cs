namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// A request for a value, answered from a transaction once it has run.
	/// </summary>
	public abstract class ResponseRequest
	{
		private DataElement m_dataElement;
		private object m_response;

		/// <summary>
		/// Creates the request; <paramref name="dataElement"/> is null for a request that is not
		/// about one element.
		/// </summary>
		internal ResponseRequest(DataElement dataElement)
		{
			m_dataElement = dataElement;
		}

		/// <summary>
		/// The element whose value is requested.
		/// </summary>
		public DataElement DataElement
		{
			get { return m_dataElement; }
		}

		/// <summary>
		/// The answer; null until the transaction has run.
		/// </summary>
		public object Response
		{
			get { return m_response; }
			protected set { m_response = value; }
		}

		/// <summary>
		/// Sets <see cref="Response"/> from the transaction.
		/// </summary>
		internal abstract void BuildResponse(UITransaction t);
	}
}
