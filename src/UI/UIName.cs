namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A name with a short and a long form, as shown to a user: the base of <see cref="ScpiName"/>,
	/// and the form of the names of enum members on the screen.
	/// </summary>
	public class UIName
	{
		private string m_shortForm;
		private string m_longForm;

		/// <summary>
		/// Creates a name.
		/// </summary>
		/// <param name="shortForm">The short form.</param>
		/// <param name="longForm">The long form.</param>
		/// <param name="isUnit">Whether the name is a unit's; the forms are kept as given either way.</param>
		internal UIName(string shortForm, string longForm, bool isUnit)
		{
			m_shortForm = shortForm;
			m_longForm = longForm;
		}

		/// <summary>
		/// The short form.
		/// </summary>
		public string ShortForm
		{
			get { return m_shortForm; }
		}

		/// <summary>
		/// The long form.
		/// </summary>
		public string LongForm
		{
			get { return m_longForm; }
		}
	}
}
