namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The unit of a <see cref="FrequencyDataElement"/>.
	/// </summary>
	[UnitList]
	public enum FrequencyUnit
	{
		/// <summary>Hertz.</summary>
		[ScpiName("HZ"), GuiName("Hz")]
		Hertz
	}
}
