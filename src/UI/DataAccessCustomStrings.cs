namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// The custom status messages of the data elements and UI adapters; the texts are in the
	/// embedded resource Agilent.Cdf.Api.UI.DataAccessCustomStrings, registered by DataElement.
	/// </summary>
	internal enum DataAccessCustomStrings
	{
		CannotConstrainNullValues,
		CannotPerformConversion,
		DecimalStringExponentTooLarge,
		DecimalStringMaximumDigits,
		EnumMustHaveSingleValue,
		ExponentTooLarge,
		FormatNotSupported,
		NanNotAllowed,
		NoData,
		NondecimalStringInvalidFormatSpecifier,
		NondecimalStringTooManyDigits,
		NotAValidChoice,
		ValueClippedToMax,
		ValueClippedToMin,
		ValueGreaterThanMax,
		ValueLessThanMin,
		ValueNotSameType,
		ValueTooLargeOrSmallForADouble,
		ValueTooLargeOrSmallForAnInt
	}
}
