namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The units of an <see cref="AngleDataElement"/>; radians are the internal unit.
	/// </summary>
	[UnitList]
	public enum AngleUnit
	{
		/// <summary>Radian.</summary>
		[ScpiName("RAD"), GuiName("rad")]
		Radian,
		/// <summary>Degree.</summary>
		[ScpiName("DEG"), GuiName("°")]
		Degree
	}
}
