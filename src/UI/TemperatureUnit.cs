namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The units of a <see cref="TemperatureDataElement"/>; kelvin is the internal unit.
	/// </summary>
	[UnitList]
	public enum TemperatureUnit
	{
		/// <summary>Kelvin.</summary>
		[ScpiName("K"), GuiName("K")]
		Kelvin,
		/// <summary>Degree Celsius.</summary>
		[ScpiName("CEL"), GuiName("°C"), PrefixNotAllowed]
		Celsius,
		/// <summary>Degree Fahrenheit.</summary>
		[ScpiName("FAR"), GuiName("°F"), PrefixNotAllowed]
		Fahrenheit
	}
}
