namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The units of a <see cref="DbmDataElement"/>; dBm is the internal unit. The decibel units
	/// take no SI prefix.
	/// </summary>
	[UnitList]
	public enum DbmUnit
	{
		/// <summary>Decibel relative to 1 mW.</summary>
		[ScpiName("DBM"), GuiName("dBm"), PrefixNotAllowed]
		DecibelMilliwatt,
		/// <summary>Decibel relative to the reference element.</summary>
		[ScpiName("DB"), GuiName("dB"), PrefixNotAllowed]
		Decibel,
		/// <summary>Watt.</summary>
		[ScpiName("W"), GuiName("W")]
		Watt,
		/// <summary>Volt (rms).</summary>
		[ScpiName("V"), GuiName("V")]
		Volt,
		/// <summary>Ampere.</summary>
		[ScpiName("A"), GuiName("A")]
		Ampere,
		/// <summary>Decibel relative to 1 mV.</summary>
		[ScpiName("DBMV"), GuiName("dBmV"), PrefixNotAllowed]
		DecibelMillivolt,
		/// <summary>Decibel relative to 1 µV.</summary>
		[ScpiName("DBUV"), GuiName("dBµV"), PrefixNotAllowed]
		DecibelMicrovolt,
		/// <summary>Decibel relative to 1 mA.</summary>
		[ScpiName("DBMA"), GuiName("dBmA"), PrefixNotAllowed]
		DecibelMilliampere,
		/// <summary>Decibel relative to 1 µA.</summary>
		[ScpiName("DBUA"), GuiName("dBµA"), PrefixNotAllowed]
		DecibelMicroampere
	}
}
