namespace Agilent.Cdf.Api
{
	/// <summary>
	/// The severity of a published status.
	/// </summary>
	public enum StatusSeverity
	{
		/// <summary>Error status.</summary>
		Error,
		/// <summary>Warning status.</summary>
		Warning,
		/// <summary>Informational status.</summary>
		Information
	}
}
