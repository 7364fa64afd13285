namespace Agilent.Cdf.Api.UI.UIAdapters
{
	/// <summary>
	/// A request to propose a value for a setting within a transaction.
	/// </summary>
	public abstract class ParameterSetRequest
	{
		/// <summary>
		/// Whether the proposed value was added; set by AddProposedValue.
		/// </summary>
		protected bool m_setOk;
		private bool m_continueOnFail;

		internal ParameterSetRequest(bool continueOnFail)
		{
			m_continueOnFail = continueOnFail;
		}

		/// <summary>
		/// Whether the value was proposed.
		/// </summary>
		public bool SetOk
		{
			get { return m_setOk; }
		}

		/// <summary>
		/// Whether the requests after this one are still made when this one fails.
		/// </summary>
		public bool ContinueOnFail
		{
			get { return m_continueOnFail; }
		}

		/// <summary>
		/// Adds the proposed value to the transaction and sets <see cref="SetOk"/>.
		/// </summary>
		internal abstract void AddProposedValue(UITransaction transaction);
	}
}
