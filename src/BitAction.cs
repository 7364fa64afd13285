namespace Agilent.Cdf.Api
{
	/// <summary>
	/// What publishing a status does to the status bit it is defined for.
	/// </summary>
	public enum BitAction
	{
		/// <summary>Sets the bit.</summary>
		Set,
		/// <summary>Clears the bit.</summary>
		Clear,
		/// <summary>Sets the bit and clears it again.</summary>
		Pulse
	}
}
