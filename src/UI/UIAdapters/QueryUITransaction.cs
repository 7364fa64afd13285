namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// The transaction of a <see cref="QueryUIAction"/>: once the action has run, each response
	/// element that the action left out of the transaction answers with its current value.
	/// </summary>
	internal class QueryUITransaction : UITransaction
	{
		private DataElement[] m_responses;

		/// <param name="action">The query.</param>
		/// <param name="sessionId">The session.</param>
		/// <param name="responses">The elements answered; may be null.</param>
		internal QueryUITransaction(QueryUIAction action, SessionId sessionId, DataElement[] responses)
			: base(action, sessionId)
		{
			m_responses = responses;
		}

		internal override bool Execute()
		{
			bool result = base.Execute();
			if (m_responses != null)
			{
				foreach (DataElement element in m_responses)
				{
					if (!(element is TransientDataElement) && !Snapshot.Contains(element))
					{
						Snapshot.Add(element, ((IArgument)element).Value);
					}
				}
			}
			return result;
		}
	}
}
