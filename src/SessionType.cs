namespace Agilent.Cdf.Api
{
	/// <summary>
	/// The kind of client a session serves.
	/// </summary>
	public enum SessionType
	{
		/// <summary>The instrument's own program, with no client.</summary>
		Internal,
		/// <summary>A graphical user interface.</summary>
		Gui,
		/// <summary>A SCPI client on one of the I/O servers.</summary>
		Scpi
	}
}
