namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The unit of an <see cref="ImpedanceDataElement"/>.
	/// </summary>
	[UnitList]
	public enum ImpedanceUnit
	{
		/// <summary>Ohm.</summary>
		[ScpiName("OHM"), GuiName("Ω")]
		Ohm
	}
}
